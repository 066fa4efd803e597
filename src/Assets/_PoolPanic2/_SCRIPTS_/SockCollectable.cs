/*
 * Sock pickups that glide onto the table and then reward whoever touches them. Each instance adds
 * itself to the static Socks list on Start and removes itself on destroy, and GetClosestSock scans
 * that list. A sock can only be taken after it arrives at its table point, either by a
 * player-controlled ball person, which gains a life, or by a BandVolvo one, which adds a sock;
 * either way the sock is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SockCollectable : MonoBehaviour
{
    Vector3 targetPosition, tv;
    bool arrived = false;


    public static List<SockCollectable> Socks;


    public static void CreateSock(Vector3 pos, Vector3 vel)
    {
        GameObject resource = Resources.Load<GameObject>("_Prefabs/SockCollectable");

        Instantiate(resource, pos, Quaternion.identity); 
    }

    public static SockCollectable GetClosestSock(Vector3 pos, float maxDistFromLevelCenter = 1000)
    {
        if (Socks == null || Socks.Count == 0)
            return null;

        float maxDistSqr = maxDistFromLevelCenter * maxDistFromLevelCenter;

        // Because of this starting minimum, a sock 1000 or more units from pos is never returned,
        // even if it passes the centre filter.
        float cSqrDist, minSqrDist = 1000000.0f;
        SockCollectable closestSock = null;

        for (int i = 0; i < Socks.Count; i++)
        {  
            SockCollectable sock = Socks[i];

            if(sock.transform.position.sqrMagnitude > maxDistSqr)
                continue; 

            cSqrDist = Rugs.RugsUtilities.Vector3SqrDistance(pos,sock.transform.position);  

            if(cSqrDist < minSqrDist)
            {
                minSqrDist   = cSqrDist;
                closestSock  = sock; 
            } 
        }  
        return closestSock;  
    }

    // Start is called before the first frame update
    void Start()
    { 
        if (Socks == null)
            Socks = new List<SockCollectable>();

        Socks.Add(this);

        targetPosition = TableManager.instance.GetNearestPointOnTable(transform.position + Vector3.right * 15.0f);
    }

    void OnDestroy()
    {
        Socks.Remove(this);
    }



    // Update is called once per frame
    void Update()
    {
        if(arrived)
            return;

        tv = targetPosition - transform.position;
        tv.y = 0;
        float dist = tv.magnitude; 
        // The sock aims at a point raised above the target by the remaining horizontal distance,
        // so it arcs down as it closes in. Since tv's length is then that distance times √2, it
        // counts as arrived once it is under about 0.71 units away horizontally.
        tv.y = dist; 
        
        transform.position = Vector3.MoveTowards(transform.position, targetPosition + tv, Time.deltaTime * 30.0f);

        arrived = tv.sqrMagnitude < 1;   
    }
    
    private void OnTriggerEnter(Collider col)
    {
        if(!arrived)
            return; 


        BallPerson person = BallPersonHelpers.GetBallPersonFromCollider(col);  

        if(person!=null)
        {
            if (person.playerControlled)
            {
                person.whiteBallController.AddLife();
                Destroy(gameObject);
            } 
            else if(person.ballPersonType == BallPerson.BallPersonType.BandVolvo)
            {
                person.GetBehaviourByType<BallBehaviourBandVolvo>().AddSock();
                Destroy(gameObject); 
            }   
        } 

    }
}
