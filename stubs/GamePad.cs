// Stand-in for MonoGame's GamePad. These machines have no pad, and the game pauses every race
// while the controlling pad is disconnected, so a pad MonoGame cannot see reads as a connected pad
// with nothing pressed and the keyboard plays. A real pad, where there is one, is read as it is.
extern alias MonoGame;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state = MonoGame::Microsoft.Xna.Framework.Input.GamePad.GetState(playerIndex);
            if (state.IsConnected)
                return state;
            return new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
        }
    }
}
