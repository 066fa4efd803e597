using UnityEngine;
using UnityEngine.UI;
using TMPro;

public interface IFlyingScoreHandler {
    void OnFlyingScoreArrived(FlyingScore fs, int size, BallPerson target);
}

/// <summary>
/// A score label that runs kWaiting, then kMoving, then kPopping. Reset parks it in kStored, where
/// Update does nothing. All timing uses unscaled time, so it keeps running when time is scaled down
/// or stopped.
/// </summary>
public class FlyingScore : MonoBehaviour {
    private enum State {
        kWaiting,
        kMoving,
        kPopping,
        kStored
    }

    public float delayBeforeMove = 0.1f; // waiting time before the label moves 
    public float moveSpeed = 4; // speed of the label movements 
    public float accelerateScale = 6;
    public float addScaleUpRate = 4; // how fast the label scales up

    public float origDelayBeforeMove = 0.1f;
    Vector3 startPos;
    Vector3 screenEndPos;
    bool enable = false;

    float accelMoveSpeed;
    BallPerson ballPerson; // the person who we'll track
    RectTransform rt;
    int size;
    Vector3 origScale;
    public TextMeshProUGUI text;
    Vector3 curPos;
    Vector3 dir;
    Vector3 newLocalScale;
    Vector3 tv = new Vector3(); // temp vector3
    Color col;
    public Image mainImage;
    float popTime = 0;
    IFlyingScoreHandler iHandler;
    State state;

    public void Init(BallPerson follow, Vector3 endScreenSpacePos, IFlyingScoreHandler handler){
        state = State.kWaiting;
        iHandler = handler;
        origDelayBeforeMove = delayBeforeMove;
        ballPerson = follow;
        screenEndPos = endScreenSpacePos;
        enable = true;
        col = follow.GetNetIdentColour();
        col.a = 0.55f;
        mainImage.color = col; // colour this balls associated colour 
        rt = GetComponent<RectTransform>(); //get the rect transform 
        // A freshly created label has size 0, so this makes it show 1. A reused label relies on
        // Reset having set size back to 0.
        Add(); // initial 
        startPos = ballPerson.positionStore;
        FollowBallPerson();
        gameObject.SetActive(true);
    }

    public void SetStartPosition(Vector3 pos){
        startPos = pos;
        FollowBallPerson();
    }

    public void Reset(){
        state = State.kStored;
        iHandler = null;
        ballPerson = null;
        delayBeforeMove = origDelayBeforeMove;
        newLocalScale = Vector3.one;
        size = 0;
        tv.x = tv.y = .25f + size * .05f;
        tv.z = 1;
        popTime = 0;
        accelMoveSpeed = 0;
        origScale = tv;
    }

    /// <summary>
    /// This only works while waiting, and it restarts the wait each time. The target scale uses the
    /// size before the increment, so the first Add gives 0.25 and the fifth gives 0.45.
    /// </summary>
    public bool Add(){
        if(state == State.kWaiting){
            delayBeforeMove = origDelayBeforeMove;
            newLocalScale = Vector3.one; // reset the scale. this will make the nice little scale when we get points for this person
            tv.x = tv.y = .25f + size * .05f;
            tv.z = 1;
            origScale = tv;
            size++;
            this.text.text = size.ToString();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Caps a label at 5 points. CanBeAddedTo refuses once it is reached.
    /// </summary>
    private bool ReachedMaxSize(){
        return size >= 5;
    }

    private void FollowBallPerson(){
        tv = Camera.main.WorldToScreenPoint(startPos);
        // Depth is dropped, so only the screen x and y are kept.
        tv.z = 0;
        transform.position = tv;
    }

    public bool CanBeAddedTo(){
        return !ReachedMaxSize() && state == State.kWaiting;
    }

    void Update() {
        // this part of the code tells the label how to behave. When a label is created, 
        // it pops up, pause for a time, move toward a certain screenspace position (where the score board is) and pops again.
        // The text value and size will be updated if more labels from the same person are added.
        if (enable) {
            if (state == State.kWaiting) { // pause state
                delayBeforeMove -= Time.unscaledDeltaTime;
                FollowBallPerson(); // follow the ball
                if(delayBeforeMove <= 0){
                    state = State.kMoving;
                    transform.localScale = origScale;
                }
                else {
                    tv = transform.localScale;
                    newLocalScale.x = Mathf.Lerp(tv.x,origScale.x,Time.unscaledDeltaTime * addScaleUpRate);
                    newLocalScale.y = Mathf.Lerp(tv.y,origScale.y,Time.unscaledDeltaTime * addScaleUpRate);
                    newLocalScale.z = Mathf.Lerp(tv.z,origScale.z,Time.unscaledDeltaTime * addScaleUpRate);
                    transform.localScale = newLocalScale;
                }
            }
            else if (state == State.kMoving) { // move toward end position
                // Speed ramps up by moveSpeed * accelerateScale per second. With 4 and 6, full
                // speed arrives after about 1/6 s. The first frame at or over the cap is clamped
                // on the next one.
                if (accelMoveSpeed < moveSpeed) {
                    accelMoveSpeed += moveSpeed * accelerateScale * Time.unscaledDeltaTime;
                }else {
                    accelMoveSpeed = moveSpeed;
                }
                curPos = transform.position;
                dir = screenEndPos - curPos;                 //  direction to the circle
                float mag = accelMoveSpeed * Time.unscaledDeltaTime; // how far should the icon move this frame 
                // Snaps to the end once it is within this frame's step, so the label never
                // overshoots.
                if(dir.magnitude > mag){
                    transform.position += dir.normalized * mag;
                }else {
                    transform.position = screenEndPos;
                    state = State.kPopping;
                }
            }
            else if (state == State.kPopping) { // pop!
                // The pop adds 5 * popTime to the scale. popTime stops just past 0.05, so the
                // growth is about 0.25.
                transform.localScale = origScale + Vector3.one * popTime * 5;
                if (popTime <= .05f) {
                    popTime += Time.unscaledDeltaTime;
                }else {
                    // This repeats every frame until something else moves the state out of
                    // kPopping, for example Reset.
                    iHandler.OnFlyingScoreArrived(this, this.size, ballPerson);
                }
            }
        }
    }
}
