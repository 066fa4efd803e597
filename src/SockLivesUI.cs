/*
 * Caches the sibling Animator, which RequireComponent guarantees is present, during Awake.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.Animator))]
public class SockLivesUI : MonoBehaviour
{

	Animator Animator;
	
	void Awake()
	{
		Animator = GetComponent<Animator>();
	}
	public void SetLives(int lives)
	{
    }
}
