/*
 * Element hooks for depooling and repooling, each of which receives the pool.
 */
namespace TalveLio
{
	public interface IComponentPoolElement
	{
		void OnDepool( IComponentPool pool );
		void OnRepool( IComponentPool pool );
	}
}
