/*
 * In Awake, runs base setup, then initialises with PoolPanicGame.Instance.
 */
using UnityEngine;

namespace Rugs{
	public class PoolPanicRoot : RugsRoot{
		
		private void Awake(){
			base.Awake();
			this.Init(PoolPanicGame.Instance);
		}	
	}
}
