/*
 * Runs an intro cutscene: it plays the intro sound, bumps a ball's animation and particles by
 * index when BumpBall is called, and loads the next scene from EndOfScene.
 */
using UnityEngine;

public class TowerCutSceneController : MonoBehaviour
{
    public Animator[] ballAnims;
    public ParticleSystem[] particleSystems;

    public void BumpBall( int index )
    {
        ballAnims[ index ].Play( "Bump" );
        particleSystems[ index ].Play();
    }

    void Start()
    {
        // Rebuilt from each ball animator's children, replacing any Inspector values, so index i
        // names the same ball in both arrays.
        particleSystems = new ParticleSystem[ ballAnims.Length ];
        for( int i = 0; i < particleSystems.Length; i++ )
        {
            particleSystems[ i ] = ballAnims[ i ].GetComponentInChildren<ParticleSystem>();
        }

        Rugs.SFXController.Play( "LEVEL_UNDERGROUND_INTRO", Rugs.RugsGlobals.Instance.audioSource );
    }

    void Update()
    {
    }

    public void EndOfScene()
    {
        GameController.LoadScene("level_underground_dropDownRail");
    }
}
