/*
 * Tile builder for a TripBuilder: generates a tile from a random seed, regenerates it, deletes it
 * and reports its state.
 */
namespace RoadTrip.Terrain
{
    public interface ITripBuilder
    {
        void GenerateTile( int randomSeed, TripBuilder trip );
        void RegenerateTile( TripBuilder trip );

        void DeleteGeneratedTile();

        bool    HasGeneratedTile { get; }
        int     TileRandomSeed { get; }
    }
}
