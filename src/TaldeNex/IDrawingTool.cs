/*
 * Drawing tool callbacks for rendering onto a DrawingSurface and for handling touches that begin,
 * move, end or are cancelled.
 */
using PelneTra;


namespace TaldeNex
{
    public interface IDrawingTool
    {
        void OnRender( DrawingSurface surface );

        /// <summary>
        /// This is the only touch handler that returns a bool.
        /// </summary>
        bool OnTouchBegan( DrawingSurface surface, Touch touch );
        void OnTouchMoved( DrawingSurface surface, Touch touch );
        void OnTouchEnded( DrawingSurface surface, Touch touch );
        void OnTouchCancelled( DrawingSurface surface, Touch touch );
    }
}
