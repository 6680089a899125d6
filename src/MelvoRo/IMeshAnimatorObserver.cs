/*
 * Observer callbacks for a MeshAnimator's jump, play and stop events.
 */
namespace MelvoRo
{
	public interface IMeshAnimatorObserver
	{
		void OnMeshAnimatorJump( MeshAnimator animator );
		void OnMeshAnimatorPlay( MeshAnimator animator );
		void OnMeshAnimatorStop( MeshAnimator animator );
	}
}
