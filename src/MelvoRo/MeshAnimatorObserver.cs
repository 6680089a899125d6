using UnityEngine;


namespace MelvoRo
{
	/// <summary>
	/// Hands the messages of the MeshAnimator beside it to delegates, so that a script
	/// elsewhere can follow an animator without being on its GameObject.
	/// </summary>
	public class MeshAnimatorObserver : MonoBehaviour, IMeshAnimatorObserver
	{
		#region Types

		public delegate void MeshAnimatorDelegate( MeshAnimator animator );

		#endregion


		#region Fields

		public MeshAnimatorDelegate JumpDelegate;

		public MeshAnimatorDelegate PlayDelegate;

		public MeshAnimatorDelegate StopDelegate;

		#endregion


		#region IMeshAnimatorObserver Methods

		public void OnMeshAnimatorJump( MeshAnimator animator )
		{
			if( JumpDelegate != null ) JumpDelegate( animator );
		}

		public void OnMeshAnimatorPlay( MeshAnimator animator )
		{
			if( PlayDelegate != null ) PlayDelegate( animator );
		}

		public void OnMeshAnimatorStop( MeshAnimator animator )
		{
			if( StopDelegate != null ) StopDelegate( animator );
		}

		#endregion
	}
}
