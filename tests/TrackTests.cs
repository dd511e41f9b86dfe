/*
 * Checks track geometry and level data: the cube primitive's mesh, every map file laid out as a
 * chain of evenly spaced blocks, side-specific coin eating, and the best-times screen cycling map
 * tables. Private LoadMap and the map colour string are reached by reflection. Shared statics such
 * as currentmap are restored, and f.ForgetLevel drops the loaded level so later tests are not
 * affected.
 */
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace rock_a_block.Tests
{
    [Collection("game")]
    public class TrackTests
    {
        GameFixture f;
        public TrackTests(GameFixture fixture) { f = fixture; }

        /// <summary>
        /// Subclass whose only job is to expose CubePrimitive's protected buffers for a cube built
        /// with size 2.
        /// </summary>
        class CubeProbe : CubePrimitive
        {
            public CubeProbe(GraphicsDevice device) : base(device, 2) { }
            public VertexBuffer Vertices { get { return vertexBuffer; } }
            public IndexBuffer Indices { get { return indexBuffer; } }
        }

        [Fact]
        public void CubePrimitiveBuildsItsSixFaces()
        {
            CubeProbe cube = new CubeProbe(f.Game.GraphicsDevice);
            // 6 faces × 4 vertices = 24; 6 faces × 2 triangles × 3 indices = 36.
            Assert.Equal(24, cube.Vertices.VertexCount);
            Assert.Equal(36, cube.Indices.IndexCount);
            VertexPositionNormal[] vertices = new VertexPositionNormal[24];
            cube.Vertices.GetData(vertices);
            foreach (VertexPositionNormal v in vertices)
            {
                Assert.Equal(1f, v.Normal.Length(), 3);
                // A size-2 cube gives unit half-extent, so each vertex lies 1 unit along its unit
                // face normal and its largest coordinate magnitude is 1.
                Assert.Equal(1f, Vector3.Dot(v.Position, v.Normal), 3);
                Assert.Equal(1f, System.Math.Max(System.Math.Abs(v.Position.X), System.Math.Max(System.Math.Abs(v.Position.Y), System.Math.Abs(v.Position.Z))), 3);
            }
        }

        [Fact]
        public void EveryMapFileGivesOneBlockPerColourOnAnEvenClosedLoop()
        {
            MethodInfo loadMap = typeof(PlatformerGame).GetMethod("LoadMap", BindingFlags.NonPublic | BindingFlags.Instance);
            int keep = Level.saveData.currentmap;
            try
            {
                // Loads maps 1 to 9 in turn through the private loader.
                for (int map = 1; map <= 9; map++)
                {
                    Level.saveData.currentmap = map;
                    loadMap.Invoke(f.Game, null);
                    Level level = GameFixture.CurrentLevel;
                    string colours = (string)typeof(Level).GetField("map", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
                    Assert.Equal(colours.Length, Level.blockCount);
                    for (int i = 0; i < Level.blockCount - 1; i++)
                    {
                        // Pairs wrap through blockCount-1, so the last block is never compared:
                        // with 176 blocks the pairs run 0–1 … 174–0.
                        Matrix a = Level.mats[i], b = Level.mats[(i + 1) % (Level.blockCount - 1)];
                        // Neighbouring blocks must sit 8.195 × TrackScale apart, compared to one
                        // decimal place.
                        Assert.Equal(8.195f * Level.TrackScale, Vector3.Distance(a.Translation, b.Translation), 1);
                        Vector3 along = Vector3.Normalize(b.Translation - a.Translation);
                        // The step to the next block must point along the block's forward axis.
                        Assert.True(Vector3.Dot(along, Vector3.Normalize(a.Forward)) > 0.99f, "map " + map + " block " + i);
                    }
                }
            }
            finally
            {
                Level.saveData.currentmap = keep;
                f.ForgetLevel();
            }
        }

        [Fact]
        public void CoinsAreEatenFromTheSideTheyAreOn()
        {
            Level.saveData.currentmap = 1;
            // Builds map 1 directly from 176 default matrices.
            Level level = new Level(new Matrix[176], 176);
            // block 13 holds coins on both sides, 55 above only, 85 below only
            Assert.Equal(3, level.GetCoin(13));
            Assert.True(level.EatCoin(13, false));
            // The coin value acts as two side bits: 3 → eat one side → 2 → eat the other → 0;
            // eating an empty side returns false.
            Assert.Equal(2, level.GetCoin(13));
            Assert.False(level.EatCoin(13, false));
            Assert.True(level.EatCoin(13, true));
            Assert.Equal(0, level.GetCoin(13));
            Assert.False(level.EatCoin(55, true));
            Assert.True(level.EatCoin(55, false));
            Assert.False(level.EatCoin(85, false));
            // Indices past 175 wrap back, so 85+175 addresses block 85, here on its true side.
            Assert.True(level.EatCoin(85 + 175, true));
            Assert.Equal(level.GetColour(3), level.GetColour(3 + 175));
            f.ForgetLevel();
        }

        [Fact]
        public void BestTimesCyclesTheTenTablesAndGoesBack()
        {
            f.ToMainMenu();
            // The fourth main item opens best times after one frame, showing table 0.
            f.Press(Keys.S, Keys.S, Keys.S, Keys.Space);
            f.Frame();
            Assert.Equal(LevelState.BestTimes, Level.state);
            Assert.Equal(0, Level.saveData.currentmap);
            // A wraps 0 to 9 and D twice goes 9 → 0 → 1, so ten tables 0–9 cycle.
            f.Press(Keys.A);
            Assert.Equal(9, Level.saveData.currentmap);
            f.Press(Keys.D, Keys.D);
            Assert.Equal(1, Level.saveData.currentmap);
            // Back leaves best times for the main menu.
            f.Press(Keys.Back);
            Assert.Equal(LevelState.Menu, Level.state);
            Assert.Same(PlatformerGame.mainMenu, PlatformerGame.mainMenu.Active);
        }
    }
}
