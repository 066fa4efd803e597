/*
 * Grows a set of small plant sprites while balls wearing a watering-can hat stand near them, and
 * shrinks them when a ball that is not standing passes over them. Start matches each sprite
 * renderer to a plant setup and squashes it flat, then FixedUpdate passes each qualifying ball's
 * position to UpdatePlantsFromPosition. That method moves each plant's fill value, which sets its
 * Y scale and animation frame. Crossing the setup's completion threshold starts automatic growth
 * and a pollen burst. The emit parameters and scratch vectors are shared fields reused on every
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

using Rugs;

using ParticleSystem = UnityEngine.ParticleSystem;

public class SmallPlantManager : MonoBehaviour
{
    /// <summary>
    /// Settings for one plant type; sprites holds the growth frames in order, from empty to full.
    /// </summary>
    [System.Serializable] public class PlantSetup
    {
        public Sprite[] sprites;
        public Color pollenColour; 
        public float fillRate = 0.1f;
        public float completeAtPercent = 0.8f;

    }

    /// <summary>
    /// Runtime state for one placed plant, built in Start from its renderer and the matching setup.
    /// </summary>
    [System.Serializable] public class SmallPlant
    {
        public SpriteRenderer spriteRenderer;

        internal bool  done, autoGrow;
        internal int   setupIndex;
        internal Transform transform;
        internal float fillRate = 0.1f, targetYScale = 1.0f;
        internal float currentFill;
        internal float completeAtPercent = 0.8f;
        /// <summary>
        /// totalFrames holds the last sprite index rather than the sprite count.
        /// </summary>
        internal sbyte totalFrames = 5, currentFrame, previousFrame;
    }

    public PlantSetup[] plantSetup;
    public SpriteRenderer[] spriteRenderers;

    SmallPlant[]              smallPlants;
    public ParticleSystem.EmitParams pollenParticleParams; 
    public ParticleSystem   pollenParticleSystem; 
    
    Vector3                   targetPosition,tv;
    Vector2                   tv2;
    public float              fluctuationSpeed = 10.0f, sprayRadius = 20.0f;
    float                     sprayRadiusSq = 20.0f,magicFluctuation;

    void Start()
    {
        // Maps the hash of each setup's first sprite to the setup's index; Add throws if two
        // setups share a first sprite.
        Dictionary<int, int> dic = new Dictionary<int, int>(); 

        for(int i = 0; i < plantSetup.Length; i++)
            dic.Add(plantSetup[i].sprites[0].GetHashCode(), i);    

        smallPlants = new SmallPlant[spriteRenderers.Length]; 
    
        SmallPlant s;
        for(int i = 0; i < smallPlants.Length; i++)
        {
            s                = smallPlants[i] = new SmallPlant();
            s.spriteRenderer = spriteRenderers[i];
            s.transform      = s.spriteRenderer.transform; 
            
            //default settings as a protection against crash. 
            s.setupIndex     = 0;
            s.done           = false;
            s.currentFill    = 0; 

            
            // If the renderer's sprite is not a setup's first frame, TryGetValue writes 0 into the
            // out field, so the plant falls back to setup 0.
            dic.TryGetValue(s.spriteRenderer.sprite.GetHashCode(), out s.setupIndex); 

            PlantSetup ps           = plantSetup[s.setupIndex]; 
            s.fillRate              = ps.fillRate;
            s.completeAtPercent     = ps.completeAtPercent; 
            s.totalFrames           = (sbyte)(ps.sprites.Length - 1); 
            tv                      = s.transform.localScale;
            s.targetYScale          = tv.y;

            // Plants start almost flat; the scale in the editor is kept in targetYScale as the
            // full-grown height.
            tv.y                    = 0.01f; 
            s.transform.localScale  = tv;
        } 
 

    
        pollenParticleParams = new ParticleSystem.EmitParams(); 
    }
 

    void FixedUpdate()
    {
        // Ranges from -0.2 to 1, so while the sine is below -0.8, growth briefly runs in reverse.
        magicFluctuation = Mathf.Min(1,Mathf.Sin(Time.timeSinceLevelLoad * fluctuationSpeed) + 0.8f);

        for(int i = 0; i < BallManager.GetBallCount(); i++)
        {
            BallPerson person = BallManager.GetBall(i);
            bool smashingThem = !person.isStanding();  

            // A ball counts only if it is active and not frozen, and it must either be off its
            // feet or wearing a watering-can hat.
            if(!person.isActiveAndEnabled || person.freeze ||(!smashingThem && (person.hat == null || person.hat.HatType != BallHat.HatTypes.WATERING_CAN)))  
                continue;   

            UpdatePlantsFromPosition(person.GetPosition(),smashingThem);  
        }
    }    

    private void UpdatePlantsFromPosition(Vector3 postion, bool smashingThem)
    {
        // Recomputed on every call, because the smash branch below overwrites it.
        sprayRadiusSq = sprayRadius * sprayRadius;  



        if(smashingThem)
        { 
            // A smash only reaches plants within 1.5 ball radii, squared on the next line.
            sprayRadiusSq = BallPerson.WhiteBall1.ballRadius * 1.5f;              
            sprayRadiusSq *= sprayRadiusSq; 
        }    

        for (int i = 0; i < smallPlants.Length; i++)
        {
            SmallPlant sp = smallPlants[i]; 

            if(sp.done && !smashingThem)
                continue;

            float change; 

            if(!sp.autoGrow || smashingThem)
            {  
                tv              = sp.transform.position;  
                // Distance is measured on the ground plane (X and Z), so height differences are
                // ignored.
                float dx        = sp.transform.position.x - postion.x, dy = sp.transform.position.z - postion.z;
                float sqrDist   = dx * dx + dy * dy;  

                if(sqrDist > sprayRadiusSq)
                    continue;   

                // Falls from 1 at the centre to 0 at the edge; at half the radius, 1 - 0.25 gives
                // 0.75.
                change       = 1.0f - sqrDist / sprayRadiusSq;  

                if(smashingThem) 
                {
                    if(sp.currentFill >= 0.99f)
                    {
                        pollenParticleParams.position             = sp.transform.position + Vector3.up + Vector3.back;
                        pollenParticleParams.startColor           = plantSetup[sp.setupIndex].pollenColour;    
                        pollenParticleParams.applyShapeToPosition = true;
                        pollenParticleSystem.Emit(pollenParticleParams,20); 
                    }        
                    change      *= -6.0f;
                    sp.autoGrow  = false;   
                    sp.done      = false; 
                    // Pulls the fill back below the threshold, so the plant must grow past it
                    // again and will re-emit pollen.
                    sp.currentFill = Mathf.Min(sp.currentFill, sp.completeAtPercent - 0.01f); 
                } 
            } 
            else 
                change = 2; 

            // With fillRate 0.1, change 0.75, a 0.02 s step and full fluctuation, fill rises by
            // 0.0015.
            sp.currentFill  += sp.fillRate * change * Time.deltaTime * magicFluctuation;  
             
            if(sp.currentFill > sp.completeAtPercent && !sp.autoGrow)
            {
                sp.autoGrow = true; 
                pollenParticleParams.position             = sp.transform.position + Vector3.up + Vector3.back;
                pollenParticleParams.startColor           = plantSetup[sp.setupIndex].pollenColour;    
                pollenParticleParams.applyShapeToPosition = true;     
                pollenParticleSystem.Emit(pollenParticleParams,20); 
            }  


            if(sp.currentFill >= 1.0f)
            {
                sp.currentFill  = 1.0f;
                sp.done         = true;  
            } 
            else if(sp.currentFill < 0)
            {
                // Clamped to 0.01 rather than 0 so the Y scale never reaches zero.
                sp.currentFill  = 0.01f; 
            }
            tv              = sp.transform.localScale;
            tv.y            = sp.targetYScale * sp.currentFill;              
            sp.transform.localScale = tv;
            // The sbyte cast truncates; with 5 sprites (totalFrames 4), a fill of 0.6 gives 2.4,
            // so frame 2.
            sp.currentFrame = (sbyte)Mathf.Clamp(sp.currentFill * sp.totalFrames, 0, sp.totalFrames); 

            // Only swaps the sprite when the frame index changes.
            if(sp.currentFrame != sp.previousFrame)
            {
                sp.previousFrame = sp.currentFrame;  
                sp.spriteRenderer.sprite = plantSetup[sp.setupIndex].sprites[sp.currentFrame]; 
            }

        } 
 

     }

    

}
