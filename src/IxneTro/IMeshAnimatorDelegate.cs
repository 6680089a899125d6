/*
 * Delegate callbacks for a MeshAnimator's frame, play and stop events.
 */
using MelvoRo;
namespace IxneTro
{
	public interface IMeshAnimatorDelegate
	{
		void OnMeshAnimatorFrame( MeshAnimator animator );
		void OnMeshAnimatorPlay( MeshAnimator animator );
		void OnMeshAnimatorStop( MeshAnimator animator );
	}
}
