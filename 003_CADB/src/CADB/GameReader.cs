/*
 * Callback contract through which a game consumer is reset and receives elements and stops.
 */
namespace Rendario.Chess.CADB
{
    public interface IGameReader
    {
        void GameReset();
        void GameAddStop();
        void GameAddElement(Element e);
    }

}
