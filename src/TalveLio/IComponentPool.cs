/*
 * Component pool contract for taking an element out, returning it, or cleaning it up.
 */
namespace TalveLio
{
    public interface IComponentPool
    {
        void Cleanup( IComponentPoolElement element );
        IComponentPoolElement Depool();
        void Repool( IComponentPoolElement element );
    }
}
