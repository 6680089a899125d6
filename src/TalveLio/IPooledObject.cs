/*
 * Pooled object that receives its GameObjectPool through a set-only property and has a Destroy
 * method.
 */
namespace TalveLio
{
	public interface IPooledObject
	{
        GameObjectPool GameObjectPool { set; }

        void Destroy();
	}
}
