/*
 * Holds one race track as a chain of block frames, each with a colour letter and a coin code, and
 * runs a race on it: the camera, countdown, coins, turning tiles and championship scoring.
 * LoadData fills the static models and sounds once. The constructor picks a map string from
 * saveData.currentmap and scales the frames into the shared static mats. StartLevel copies the
 * menu choice into saveData and creates the players, then Update and Draw run each frame, with
 * Draw's countdown switching state to Race. Track positions are floats in blockWidth units,
 * wrapped modulo blockCount - 1 by every per-block lookup.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EasyStorage;
using System.Xml.Serialization;
#endregion

namespace rock_a_block
{
    /// <summary>
    /// Represents a single level in the game that draws the static tiles
    /// </summary>
    public class Level : IDisposable
    {

        #region Variables

        public static AddOns p1AddOn;
        public static AddOns p2AddOn;

        /// <summary>
        /// Multiplies every block position in the constructor and scales models and camera
        /// distances; calcDY divides by it again, so height differences come out in unscaled units.
        /// </summary>
        public static float TrackScale = 2;

        /// <summary>
        /// Not assigned here; drawAllDebugMats builds its own local effect of the same name.
        /// </summary>
        private static BasicEffect DebugEffect;

        public static Model Blimp;
        public static Model Stadium;
        public static Model Sky;
        public static Model StartSign;
        public static Model EndSign;
        public static Model Start1;
        public static Model Start2;
        public static Model Start3;
        private static Model coin;

        public static Model playerBox;

        private static Model startBox;
        private static Model endBox;
        public static Model addOnWreath;
        public static Model addOnSkis;
        public static Model addOnBunnyEars;
        public static Model addOnCheese;
        public static Model addOnCap;
        public static Model addOnDevil;
        public static Model addOnFin;
        public static Model addOnArms;
        public static Model addOnCrazyHat;
        public static Model addOnDaisy;
        public static Model addOnHotRod;
        public static Model addOnHotRodBlue;
        public static Model addOnMoustache;
        public static Model addOnSunglasses;
        public static Model addOnTopHat;
        public static Model addOnXwing;

        /// <summary>
        /// One frame per block, with positions already multiplied by TrackScale. It is static, so
        /// every Level shares it and the most recently constructed one overwrites it.
        /// </summary>
        public static Matrix[] mats;
        /// <summary>
        /// Number of blocks. Per-block lookups wrap with blockCount - 1, so the last block is never
        /// reached by position and DrawTiles skips it.
        /// </summary>
        public static int blockCount;

        // Key locations in the level.
        private string map;
        private string coinsStr;

        /// <summary>
        /// Per-block turning state: SetDyaw and SetDY write it, and DrawTiles advances yaw toward 0
        /// or π.
        /// </summary>
        private Tile[] tiles;

        public PostFX postFX;

        public static Matrix cameraMatrix;
        public static Matrix cameraMatrixTrans;

        /// <summary>
        /// Right-stick offsets in radians, added to tilt (Y) and yaw (X). They carry over between
        /// frames and StartLevel resets them to 0.
        /// </summary>
        private float camInputY;
        private float camInputX;

        public static AIType opponentMode = AIType.ARCHIE;

        /// <summary>
        /// Holds 15 add-on models in the order LoadData assigns; the wreath is kept out of it and
        /// drawn only at the start block.
        /// </summary>
        public static Model[] addOns = new Model[15];
        public static Model addOnModel;
        public static Model opponentModel;

        /// <summary>
        /// Grows 0.1 per drawn frame while the wreath shows; it drives both its spin and its bob.
        /// </summary>
        float wreathRot = 0;
        private static Vector3 blimpPos = new Vector3(130, 250, 130);
        private static Vector3 blimpPos2 = new Vector3(130, 300, 130);

        public static aVolume crowdVol;
        public static SoundEffect crowdSound;
        public static SoundEffectInstance crowdSoundInstance;

        public static SoundEffect pistolSound;
        public static SoundEffect beepSound;
        public static SoundEffect click01Sound;
        public static SoundEffect click02Sound;

        /// <summary>
        /// Shared race phase. Menu, ShowLeague and BestTimes stop Update early, Demo runs the
        /// fly-in camera, CountDown draws the countdown models, and Winner eases the camera.
        /// </summary>
        public static LevelState state;

        /// <summary>
        /// Draw clears both at race start. ChampionshipResults matches them by reference against
        /// the championship entries.
        /// </summary>
        public static Player whoWon = null;
        public static Player whoLost = null;
        /// <summary>
        /// Time of the win in PlatformerGame.TotalMilliseconds, the start of the 4 s camera ease in
        /// SetCameraMatrix.
        /// </summary>
        public static double whenWon = 0;

        // Level content.
        public Player Player
        {
            get { return player; }
        }
        Player player;

        public Player Player2
        {
            get { return player2; }
        }
        Player player2;
        public static SaveData saveData;
        public static SaveGame saveGame;
        public static SaveGame saveGameMerge;

        public int Score
        {
            get { return score; }
        }
        int score;

        /// <summary>
        /// Records which countdown second has already beeped, so each second beeps once even though
        /// Draw runs many times per second.
        /// </summary>
        int beepIndex;
        /// <summary>
        /// StartLevel sets it at the start of the fly-in, and SetCameraMatrix resets it when the
        /// fly-in ends, so Draw's countdown times from that moment.
        /// </summary>
        private double startTimeInMilliSecs;
        public static double raceStartTimeInMilliSecs;
        public static double raceTimeInMilliSecs;
        public TimeSpan TimeRemaining
        {
            get { return timeRemaining; }
        }
        TimeSpan timeRemaining;


        List<Matrix> DebugMats = new List<Matrix>();
        /// <summary>
        /// Spin angle shared by all coins. It grows 0.04 rad per DrawTiles call.
        /// </summary>
        private static float coinAngle = 0;

        /// <summary>
        /// Track length of one block. A position x lies in block floor(x / 64), so 1920 is 30
        /// blocks and 3200 is 50.
        /// </summary>
        public static float blockWidth = 64;
        /// <summary>
        /// Championship pairings, one row per group of three rounds. Each row pairs four entries
        /// both ways; row 0 gives 0↔1 and 2↔3, row 1 gives 0↔2 and 1↔3, row 2 gives 0↔3 and 1↔2.
        /// </summary>
        public static int[,] rounds = new int[,] { { 1, 0, 3, 2 }, { 2, 3, 0, 1 }, { 3, 2, 1, 0 } };

        // Level game state.
        public static int musicIndex = 0;
        public static int musicChangeWait=0;
        public static int tutorial = 0;
        
        public static ContentManager Content;

        public static Song music;
        public static Song music2;

        /// <summary>
        /// Coin code per block: 0 none, 1 above the track, 2 below it, 3 both. EatCoin lowers the
        /// codes as coins are taken.
        /// </summary>
        private int[] coins; 
        public static bool forceSave = false;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructs a new level.
        /// </summary>
        /// <param name="amats">the matrices passed in from the processor</param>
        /// <param name="count"> the total number of blocks</param>
        public Level(Matrix[] amats, int count)
        {
            // create the map
            map =
    "GGGGGRGGGGGRGGGRGGRGRGRGRGRGRGGGGRGGGGRGGRRGGRRGGRRGGRRGGGGGRRRRRGGGGGRRRRRRGGGGRRRRGGGGRRRRGRGRGGGGGBBBBBGGGGGGGGGGRGGGGGRGGGRGGRGRGRGRGRGRGGGGRGGGGRGGRRGGRRGGRRGGRRGGGGGRRRRRGGGGGRRRRRRGGGGRRRRGGGGRRRRGRGRGGGGGBBBBBGGGGGRGGGGGRGGGRGGRGRGRGRGRGRGGGGRGGGGRGGRRGGRRGGRRGGRRGGGGGRRRRRGGGGGRRRRRRGGGGRRRRGGGGRRRRGRGRGGGGGBBBBBGGGGGRGGGGGRGGGRGGRGRGRGRGRGRGGGGRGGGGRGGRRGGRRGGRRGGRRGGGG";

            // saveData must be loaded before a Level is built. Values 1 to 9 replace the default
            // map, and any other value keeps it. DrawTiles reads the letters R, G, B and Y as the
            // block's colour group.
            switch (saveData.currentmap)
            {
                case 1:
                    map =
                            "RRRRGGGGGGGBBBBBYYYYYRRRRGGGGBBBBYYYYRRRRGGGGBBBBYYYYBBBBGGGGRRRRYYYYBBBBYYYYRRRGGGBBBYYYBBBYYYBBBYYYBBBYYYBBBYYYBBBYYYBBBYYYBBBYYYBBYYYRRRGGGBBBGGGRRRYYYBBBYYYBBBYYYBBBYYYBBBB"; //12x8*3 blocks
                    break;
                case 2:
                    map =
                            "RRRGGGGRRGGGRRGGRRGGRRGGRRGGGRRRGGGRRRGGGRRRGGGGRGGGGRGGRRGGRRGGRRGGRRGGGGGRRRRRGGGGGRRRRGRGRGGGGRRRRRRGGGGRRRRGGGGGBBBBBGGGGGRGGGGRGGGGGRGGGRRGGRRGGRRRRR"; //12x16*2 blocks
                    break;
                case 3:
                    map =
                            "RRRRYYRRRYYYRRRYYYYYRYRRRYRRRRRYRRRRRYRRRYYRRRGGGGBBBBGBBGBBBBGGGGBBBBGBBBGBBBYYRRYYRRYYRRYYRRRRGGGGBBBBGRYBGRYBGRYBBBBYYYBBBYYYRRRYYYRRRYYYRRRGGGRRRGGRRGGRRGGRRGGRRYYBBYYYRRRYYYRRRYYYRYRRYRRYRRRRYYRRRRRYRYRRRRGGGGBBBBGGGGBBBBGGGGBBBBBBGRRRRGGGGBBBB"; //contact lens
                    break;
                case 4:
                    map =
                            "RRRGGGGGRRRRRGGGGGRRRRRRGGGGRRRRGGGGRRRRGGGGGRGGGGGRGGGRGGRGRGRGRGRGRGGGGRGGGGRGGRRGGRRGGRRGGRRGRGRGGGGGBBBBBGGGGGRRRRRGGGGGRRRRRRGGGGRRRRGGGGRRRGGGGGGGGGGRGGGGGRGGGRGGRGRGRGRGRGGGGRGGGGRGGRRGGRRGGRRGGRR"; //tribble
                    break;
                case 5:
                    map =
                        "RRRRGGGGGGGBYRGBYRGBBBYYRYYRRGRGGRGBBBBYYYYRRRRGGRGBBGBYYYYBBBBGGGGRRRRYYYYBBBBYYYYRRRGGBBYYBBYYBBYYBBYYBBYYBBYYBYBYYBBYYRRRGGGBBBGGRYBBYYBBYYBBYYBBYYBBYYRRGGBBYBBGGBBGGRRGGBBYRRGGBBY"; 
                    break;
                case 6:
                    map =
                        "RRYYYRRRYYYRRRYYYRGBYRGBYRGBYYRRRRRYRYRRRRGGGGBBBBGGGGBBBBGGGGBBBBGBBBGBBBYYRRYYRRYYRRYYRRRRGGGGBBBBGRYBGRYBGRYBGRYBGRYBBBBYYYBBBYYYRRRYYYRRRYYYRRRGGGRRRGGRRGGRRGGRRGGRRYYBBYYYRRRYYYRRRYYYYYRRRRRYRRRR";
                    break;
                case 7:
                    map =
                        "RRGGBYRGRYBGGGBBBYYYRRYYRRGBGBGBYYRRRRRRRGBYRGBYRRRRRRRGBYRGBYRRRRRRRRGBYRGBYRRRRRRRYRRRRYRRRYRYRRRRRRGBYRGBYRRRRGBYRGBYRRRRRRGGGBBYYBBYYBBYYBBYYBBGGRYRYYYYYYRRRRYYRRYRRYYRRRRR";
                    break;
                case 8:
                    map =
                        "RRRRRGGGGGRGRRRRYRRRRGRRRRYRRGRYYRGRYRGRRRRRRYYYYBGGGGGBBBBYYYRRYYRRGGBBYYBBYYBBYYBBBBYYBBYYRGGGGGRGRRRRYRRRRGRRRRYRRGRYRGRYRGRRRRRRYYYYBGGGGGBBBBYYYRRYYRRGGBBYYBBYYBBYYBBBBYYBBYYRGGGGGRGRRRRYRRRRGRRRRYRRGRYRGRYRGRRRRRRYYYYBBGGGBBBBYYYRRYYRRGGBBYYBBYYBBYYBBBBYYBBYYBBBBBGBBBBGBBGBGBGGBBYYYYYRRGBYRGBYRGBYRGBY";
                    break;
                case 9:
                    map =
                        "RRRRYBGRYBGBGRYBGGRRRGGBBYYYRYBGRYBGRYBGGRRYYBBGGBBYYRRYBGRYBGBGRYBGGGGGRRRRYBGRYBGBYRYBGGRRRGGBBYYYRYBGRYBGRYBGGRRYYBBGGBBYYRRYBGRYBGGBYRYBGGBBYYRRGGBBGGBBYYRRGBBYRYRGBGRRGGBBGGGG";
                    break;
                
            }

            // Each character's position is a block index. The digits 1, 2 and 3 become coin codes,
            // and any other character leaves 0.
            coinsStr = "             3333                                      1111                          2222                        111111          2121                 22222                         11                  3333                                      1111                          2222                        111111          2121                 22222                         11    ";

            // Sized from the frames passed in, not from count, so SetDyaw and SetDY check against
            // this length.
            tiles = new Tile[amats.Length];

            // Reads count characters of coinsStr, so that string must be at least count long.
            coins = new int[count];
            for (int j = 0; j < count;j++)
            {
                if (coinsStr[j] == '1')
                {
                    coins[j] = 1;
                }
                if (coinsStr[j] == '2')
                {
                    coins[j] = 2;
                }
                if (coinsStr[j] == '3')
                {
                    coins[j] = 3;
                }
            }

            // When amats already has count elements, Array.Resize keeps the same array, so the
            // scaling below also changes the caller's matrices. Otherwise it copies and truncates
            // or pads with zero matrices.
            mats = amats;

            Array.Resize(ref mats, count);

            // Scales only the translation row (M41–M43), so spacing grows by TrackScale while each
            // block's orientation stays the same.
            for (int j = 0; j < count; j++)
            {
                mats[j].M41 *= TrackScale;
                mats[j].M42 *= TrackScale;
                mats[j].M43 *= TrackScale;
            }

            blockCount = count;

            // Writes to the console only; construction still goes on with the shorter map.
            if (map.Length < blockCount)
            {
                Console.Write("error");
            }
            // A new level waits in Menu until StartLevel moves it to Demo.
            state = LevelState.Menu;

            timeRemaining = TimeSpan.FromMinutes(5);
        }



        /// <summary>
        /// Creates the player and the opponent, and links them to the championship entries.
        /// </summary>
        private void CreatePlayers()
        {
            // Championship mode ties the two Player objects to the entries in
            // PlatformerGame.champs, so ChampionshipResults can find the winner and loser by
            // reference.
            if (saveData.championship)
            {
                int number = PlatformerGame.champs.Count;
                // Three rounds share one pairing row, so champRound 0–2 uses row 0, 3–5 row 1 and
                // 6–8 row 2.
                int index = saveData.champRound / 3;

                int playerIndex = -1;
                int opponentIndex = -1;
                string opponent = "unknown";

                for (int i = 0; i < number; i++ )
                {
                    if (PlatformerGame.champs[i].name.ToLower().Contains("player"))
                    {
                        // The opponent is the entry paired with the first entry whose name
                        // contains "player". For example, in row 1 a player at index 1 meets entry
                        // 3.
                        int pairedIndex = rounds[index, i];
                        opponent = PlatformerGame.champs[pairedIndex].name;

                        SetOpponent(opponent);
                        playerIndex = i;
                        break;
                    }
                }

                for (int i = 0; i < number; i++)
                {
                    // This is a case-sensitive Contains on the opponent name, while the player
                    // search above lower-cases. If no entry matches, opponentIndex stays -1 and no one
                    // is linked to player2.
                    if (PlatformerGame.champs[i].name.Contains(opponent))
                    {
                        opponentIndex = i; 
                        break;
                    }
                    

                }

                // Both players are built after SetOpponent has run, so player2 takes the
                // opponent's model.
                player = new Player(this, 0, addOnModel);
                player2 = new Player(this, 1, opponentModel);

                if (playerIndex >= 0)
                {
                    PlatformerGame.champs[playerIndex].player = player;
                }
                if (opponentIndex >= 0)
                {

                    PlatformerGame.champs[opponentIndex].player = player2;
                }
            }
            else
            {
                player = new Player(this, 0, addOnModel);
                player2 = new Player(this, 1, opponentModel);
            }
        }

        /// <summary>
        /// Must run before any Level is built or started. The models and sounds go into static
        /// fields shared by every instance, and crowdVol is needed by StartLevel and Update.
        /// </summary>
        public static void LoadData(IServiceProvider serviceProvider)
        {
            Content = new ContentManager(serviceProvider, "Content");

            Blimp = Content.Load<Model>("models/Blimp");
            Stadium = Content.Load<Model>("models/stadium 01");
            Sky = Content.Load<Model>("models/eviroDome");
            Start1 = Content.Load<Model>("models/one");
            Start2 = Content.Load<Model>("models/two");
            Start3 = Content.Load<Model>("models/three");
            playerBox = Content.Load<Model>("models/tau");

            coin = Content.Load<Model>("models/coin_spin");

            addOnWreath = Content.Load<Model>("models/AddOn_Wreath");
            addOnSkis = Content.Load<Model>("models/AddOn_Ski");
            addOnBunnyEars = Content.Load<Model>("models/AddOn_BunnyEars");
            addOnSunglasses = Content.Load<Model>("models/AddOn_Sunglasses");
            addOnCap = Content.Load<Model>("models/AddOn_Cap");
            addOnCheese = Content.Load<Model>("models/AddOn_Cheese");
            addOnDevil= Content.Load<Model>("models/AddOn_Devil");
            addOnArms = Content.Load<Model>("models/AddOn_Arms");
            addOnCrazyHat = Content.Load<Model>("models/AddOn_CrazyHat");
            addOnDaisy = Content.Load<Model>("models/AddOn_Daisy");
            addOnHotRod = Content.Load<Model>("models/AddOn_HotRod");
            addOnHotRodBlue = Content.Load<Model>("models/AddOn_HotRod_Blue");
            addOnMoustache = Content.Load<Model>("models/AddOn_Moustache");
            addOnFin = Content.Load<Model>("models/AddOn_Sharkfin");
            addOnTopHat = Content.Load<Model>("models/AddOn_TopHat");
            addOnXwing = Content.Load<Model>("models/AddOn_Xwing");
            // Loads the wreath a second time, replacing the earlier assignment.
            addOnWreath = Content.Load<Model>("models/AddOn_Wreath");


            // Index order here fixes which add-on each slot number picks.
            addOns[0] = addOnBunnyEars;
            addOns[1] = addOnXwing;
            addOns[2] = addOnCap;
            addOns[3] = addOnCheese;
            addOns[4] = addOnDevil;
            addOns[5] = addOnArms;
            addOns[6] = addOnCrazyHat;
            addOns[7] = addOnDaisy;
            addOns[8] = addOnHotRod;
            addOns[9] = addOnHotRodBlue;
            addOns[10] = addOnMoustache;
            addOns[11] = addOnFin;
            addOns[12] = addOnTopHat;
            addOns[13] = addOnSunglasses;
            addOns[14] = addOnSkis;

            startBox = Content.Load<Model>("models/StartBlock01");
            endBox = Content.Load<Model>("models/EndBlock01");
            StartSign = Content.Load<Model>("models/StartSign");
            EndSign = Content.Load<Model>("models/FinishSign");


            music = Content.Load<Song>("Sounds/music");
            music2 = Content.Load<Song>("Sounds/music2");
            crowdSound = Content.Load<SoundEffect>("Sounds/crowd");
            // The crowd loop starts at once at volume 0. From then on crowdVol raises the volume
            // through fadeIn calls in StartLevel and Update.
            crowdSoundInstance = crowdSound.CreateInstance();
            crowdSoundInstance.Volume = 0;
            crowdSoundInstance.IsLooped = true ;
            crowdSoundInstance.Play();

            crowdVol = new aVolume( crowdSoundInstance );
            
            pistolSound = Content.Load<SoundEffect>("Sounds/pistol");
            beepSound = Content.Load<SoundEffect>("Sounds/countdown_beep");

            click01Sound = Content.Load<SoundEffect>("Sounds/click01");
            click02Sound = Content.Load<SoundEffect>("Sounds/click02");

            InitDebugEffect();
        }


        #endregion

        #region Unload

        /// <summary>
        /// Unloads the level content.
        /// </summary>
        public void Dispose()
        {
            // Content is static, so this unloads the models and sounds LoadData placed in the
            // shared fields for every Level, not only this one.
            Content.Unload();
        }


        #endregion
        #region Accessors

        public void SetDyaw(int x, float dyaw)
        {
            // Out-of-range indices are ignored. A nonzero dyaw makes DrawTiles turn that block on
            // each unpaused frame.
            if (x >= 0 && x < tiles.Length)
                tiles[x].dyaw = dyaw;
        }

        public void SetDY(int x, float dy)
        {
            if (x >= 0 && x < tiles.Length)
                tiles[x].DY = dy;
        }

        public char GetColour(int x)
        {
            // Wraps the block index onto the track. With blockCount 200, x = 205 gives 205 % 199 =
            // 6. A negative x keeps a negative remainder in C#, so it returns a space.
            x = x % (blockCount - 1);
            if (x >= 0)
                return map[x];
            else
                return ' ';
        }



        public int GetCoin(int x)
        {
            // Uses the same wrap as GetColour and returns the block's coin code.
            x = x % (blockCount - 1);
            if (x >= 0)
            {
                return coins[x];
            }
            return ' ';
        }

        public bool EatCoin(int x, bool below)
        {
            // Takes a coin on the side the player touches and returns whether one was taken. below
            // selects the lower coin, which DrawTiles draws under the track.
            x = x % (blockCount - 1);
            if (x >= 0)
            {
                // Code 1 is the upper coin, so it is taken only from above. Code 2 is taken only
                // from below, and touching the other side leaves it in place.
                if (coins[x] == 1 && !below) 
                {
                    coins[x] = 0;
                    return true;
                }
                else if (coins[x] == 2)
                {
                    if (below)
                    {
                        coins[x] = 0;
                        return true;
                    }
                }
                else if (coins[x] == 3)
                {
                    // Code 3 holds both coins. Taking the lower one leaves code 1, and taking the
                    // upper one leaves code 2.
                    if (below) 
                    {
                        coins[x] = 1;
                        return true;
                    } 
                    else 
                    {
                        coins[x] = 2;
                        return true;
                    }
                }
            }
            return false;

        }

        #endregion


        public void calcCameraPositions(float x, float extraAngle, float extraDistance, ref Vector3 eye, ref Vector3 at, ref Vector3 up)
        {
            // Gives the one-player eye, target and up vectors for track position x. The camera
            // orbits the interpolated block frame at a distance along its Right axis, turned by
            // the saved yaw and tilt, extraAngle and the right-stick offsets.
            Matrix mtween = calcTweenMatrix(x);
            Matrix boxmat = mtween;

            GamePadState pad = GamePad.GetState(Menu.controllingPlayer);

            // Menu.controllingPlayer's right stick steers the camera.
            float X = pad.ThumbSticks.Right.X;
            float Y = pad.ThumbSticks.Right.Y;
            float xAngle = 0f;
            float yAngle = 0f;
            // saveData stores yaw and tilt in degrees; they are turned to radians here.
            float yawAngle = extraAngle + (float)(saveData.OnecameraYaw/180.0 * Math.PI);
            float tiltAngle = (float)(saveData.OnecameraTilt/180.0 * Math.PI);
            // On map 3 in one-player mode, tilt is reduced over two stretches of track, 1500–1884
            // and 5632–6016, which are the same window 4132 units apart.
            if (saveData.currentmap == 3 && saveData.twoPlayer == false)
            {
                if (Player.Position.X > 1500 && Player.Position.X < 1884f)
                {
                    // c ramps from 0 to 128 over the first 128 units, stays 128, then falls back
                    // to 0 over the last 128 units of the window.
                    float c = Player.Position.X - 1500;
                    if (c > 128)
                    {
                        c = 128;
                        if (Player.Position.X > 1756f)
                        {
                            c = Player.Position.X - 1756f;
                            c = 128-c;
                        }
                    }
                    // The factor runs from 1 down to 30/158, about 0.19. For example, x = 1564
                    // gives c = 64 and a factor of 94/158, about 0.59.
                    tiltAngle *= (158-c)/158;
                }
                if (Player.Position.X > 5632f && Player.Position.X < 6016f)
                {
                    float c = Player.Position.X - 5632f;
                    if (c > 128)
                    {
                        c = 128;
                        if (Player.Position.X > 5888f)
                        {
                            c = Player.Position.X - 5888f;
                            c = 128 - c;
                        }
                    }
                    tiltAngle *= (158 - c) / 158;
                }


            }


            // The fly-in ignores the stick and uses only the saved angles plus extraAngle.
            if (state == LevelState.Demo)
            {
                xAngle = 0f;
                yAngle = 0f;
            }
            else
            {
                // Stick values under 0.2 in size count as zero, so a resting stick does not drift
                // the camera.
                if (Math.Abs(X) < 0.2f)
                    X = 0;

                if (Math.Abs(Y) < 0.2f)
                    Y = 0;


                // While racing, the offsets build up by 0.05 rad per frame at full deflection.
                if (state == LevelState.CountDown || state == LevelState.Race)
                {
                    camInputX = camInputX + X * 0.05f;
                    camInputY = camInputY + Y * 0.05f;
                }
                else
                {
                    // Outside the race, each offset shrinks by 5% per frame until it is under 0.01
                    // in size.
                    if (Math.Abs(camInputX) > 0.01f)
                        camInputX = camInputX * 0.95f;
                    if (Math.Abs(camInputY) > 0.01f)
                        camInputY = camInputY * 0.95f;
                }

                // Keeps the combined yaw and tilt within ±1 rad by trimming the stick offset. This
                // clamp is skipped while PlatformerGame.screenshot is set.
                if (PlatformerGame.screenshot == false)
                {
                    if (camInputX + yawAngle > 1.0f)
                        camInputX = 1.0f - yawAngle;
                    if (camInputX + yawAngle < -1.0f)
                        camInputX = -1.0f - yawAngle;

                    if (camInputY + tiltAngle > 1.0f)
                        camInputY = 1.0f - tiltAngle;
                    if (camInputY + tiltAngle < -1.0f)
                        camInputY = -1.0f - tiltAngle;
                }
                xAngle = camInputX;
                yAngle = camInputY;
            }

            // Map 8 in one-player mode moves the camera 20 units closer before scaling.
            if (saveData.currentmap == 8 && saveData.twoPlayer == false)
            {
                extraDistance  -= 20;
            }

            // Puts the unrotated camera offset on the block's Right axis at the saved distance
            // plus extraDistance, times TrackScale.
            boxmat.Translation = mtween.Right * (saveData.OnecameraDistance + extraDistance) * Level.TrackScale;
            
            // Matrix.Multiply with a rotation also turns the translation row, so the offset turns
            // around the block's Up axis by yaw and then around the already turned Forward axis by
            // tilt.
            Matrix cmat = Matrix.CreateFromAxisAngle(mtween.Up, xAngle + yawAngle);
            boxmat = Matrix.Multiply(boxmat, cmat);
            cmat = Matrix.CreateFromAxisAngle(boxmat.Forward, yAngle + tiltAngle);
            boxmat = Matrix.Multiply(boxmat, cmat);

            // Subtracting the turned offset puts the eye on the opposite side of the block from
            // Right, looking back at the block's position with the block's Up as up.
            boxmat.Translation = mtween.Translation - boxmat.Translation;
            eye = boxmat.Translation;
            at = mtween.Translation;
            up = mtween.Up;

            
        }

        public void calcCameraPositions2player(float x, float x2, float extraAngle, float extraDistance, ref Vector3 eye, ref Vector3 at, ref Vector3 up)
        {
            // Gives the shared two-player camera. It looks at the midpoint of both players, with
            // world Y as up, from beside the player who is behind.
            Matrix mtween = calcTweenMatrix(x);
            Matrix mtween2 = calcTweenMatrix(x2);

            Vector3 separation = mtween.Translation - mtween2.Translation;
            float separationLength = separation.Length();
            // In two-player mode the passed extraDistance is replaced by half the players'
            // separation minus 10, kept in 0–200. A separation of 300 gives 140.
            if (saveData.twoPlayer)
            {
                extraDistance = separationLength / 2;
                extraDistance -= 10;
                if (extraDistance < 0) extraDistance = 0;
                if (extraDistance > 200) extraDistance = 200;
            }

            at = (mtween.Translation + mtween2.Translation) * 0.5f;
            up = Vector3.UnitY;

            Vector3 eyeDirection = at;
            eyeDirection.Y = 0;
            eyeDirection.Normalize();

            // The player with the smaller track position is behind, and the eye is placed on the
            // -Right side of that player's frame.
            if (x2 < x)
                eyeDirection = -mtween2.Right;
            else
                eyeDirection = -mtween.Right;
            
            // Distance is the saved two-player distance plus the separation term, scaled by
            // TrackScale.
            eye = at + eyeDirection * (saveData.TwocameraDistance + extraDistance) * Level.TrackScale;
            
            Vector3 eye2 = eye;
            eye2.Y = 0;
            float eyeDistance = eye2.Length();

            // Keeps the eye at or above height 0.
            if (eye.Y < 0) eye.Y = 0;

            // The eye rises by however far it is more than 550 units from the world Y axis
            // horizontally. A horizontal distance of 600 lifts it 50.
            if (eyeDistance > 550) 
            {
                eye.Y += (eyeDistance - 550);
            }
        }


        public void SetCameraMatrix(GameTime gameTime)
        {
            // Fills cameraMatrix, the view matrix, and cameraMatrixTrans, the camera's world
            // frame, for this frame. It also ends the Demo fly-in.
            if (Level.state == LevelState.Demo)
            {
                float extraAngle = 0;
                // The fly-in starts 3000 units out and closes 1 unit per 2 ms, so it reaches 0
                // after 6000 ms.
                float extraDistance = 3000f - (float)(PlatformerGame.TotalMilliseconds - startTimeInMilliSecs)/2;

                // On a first game, in one-player mode, 5 s into the fly-in, the rotate-block hint
                // pops up once. tutorial = 1 stops it from showing again.
                if (saveGame.firstGame && tutorial < 1 && (PlatformerGame.TotalMilliseconds - startTimeInMilliSecs) > 5000 && !saveData.twoPlayer && !PlatformerGame.popup.active)
                {
                    tutorial = 1;
                    PlatformerGame.popup.Start("use LB and RB", "to rotate your block", false, true);
                }


                Vector3 eye = Vector3.Up;
                Vector3 at = Vector3.Up;
                Vector3 up = Vector3.Up;

                // When the fly-in ends, the state becomes CountDown and the timer restarts, which
                // gives Draw's countdown its zero.
                if (extraDistance < 0)
                {
                    extraDistance = 0;
                    Level.state = LevelState.CountDown;
                    startTimeInMilliSecs = PlatformerGame.TotalMilliseconds;
                }

                // The camera also turns in from 3 rad to 0 as the distance closes.
                extraAngle = extraDistance / 1000f;

                calcCameraPositions(Player.Position.X, extraAngle, extraDistance, ref eye, ref at, ref up);

                cameraMatrix = Matrix.CreateLookAt(eye, at, up);
                // Transposing the view's rotation inverts it. The view's translation run through
                // that inverse and negated is the eye position, so this matrix holds the camera's
                // orientation and eye in world space.
                cameraMatrixTrans = Matrix.Transpose(cameraMatrix);
                cameraMatrixTrans.Translation = -Vector3.Transform(cameraMatrix.Translation, cameraMatrixTrans);

            }
            else
            {
                Vector3 eye = Vector3.Up;
                Vector3 at = Vector3.Up;
                Vector3 up = Vector3.Up;

                float posX = Player.Position.X;
                float posX2 = Player.Position.X;
                float extraDist = 0;
                float winLerp = 0;

                if (saveData.twoPlayer)
                {
                    posX2 = Player2.Position.X;
                    extraDist = Math.Abs(Player.Position.X + Player2.Position.X) / 10;
                    extraDist -= 100;
                    if (extraDist < 0) extraDist = 0;
                    if (extraDist > 170) extraDist = 170;
                }
                
                // After a win, the camera eases over 4 s from the trailing position to the winner,
                // or to the leader in two-player mode. winLerp is 0 outside the Winner state, so
                // posX is unchanged then.
                if (state == LevelState.Winner)
                {
                    if (saveData.twoPlayer)
                    {
                        // Makes posX the player behind and posX2 the leader, so the ease moves
                        // toward the leader.
                        if (posX2 < posX)
                        {
                            posX2 = Player.Position.X;
                            posX = Player2.Position.X;
                        }
                    }
                    else
                        posX2 = whoWon.Position.X;

                    // Elapsed time since the win, capped at 4000 ms and scaled to 0–1.
                    winLerp = (float)(PlatformerGame.TotalMilliseconds - whenWon);

                    if (winLerp > 4000)
                        winLerp = 4000;
                    winLerp = winLerp / 4000;

                    // For example, 1000 ms gives t = 0.25, cos(π/4) ≈ 0.707, and 1 − 1.707/2 ≈
                    // 0.146. At 2000 ms the value is 0.5.
                    winLerp = 1 - (float)(Math.Cos(winLerp * Math.PI) + 1) / 2; //0-1 cosine ease 
                }

                posX = (posX2-posX)*winLerp+posX;

                
                // The two-player camera gets both positions. The one-player camera uses only the
                // eased posX.
                if (saveData.twoPlayer)
                {
                    calcCameraPositions2player(posX, posX2, 0, extraDist, ref eye, ref at, ref up);
                }
                else
                {
                    calcCameraPositions(posX, 0, extraDist, ref eye, ref at, ref up);
                }

                cameraMatrix = Matrix.CreateLookAt(eye, at, up);
                cameraMatrixTrans = Matrix.Transpose(cameraMatrix);
                cameraMatrixTrans.Translation = -Vector3.Transform(cameraMatrix.Translation, cameraMatrixTrans);
            }
        }

        public static void SetOpponent(string str)
        {
            // Case-insensitive. Each name that matches overwrites the model and AI type, so the
            // last match in this order wins. A string with no match leaves both values as they
            // were.
            if ( str.ToLower().IndexOf( "archibald" ) != -1 )
            {
                opponentModel = addOnTopHat;
                opponentMode = AIType.ARCHIE;
            }

            if (str.ToLower().IndexOf("clemence") != -1)
            {
                opponentModel = addOnCrazyHat;
                opponentMode = AIType.CRAZY;
            }

            if (str.ToLower().IndexOf("lance") != -1)
            {
                opponentModel = addOnHotRodBlue;
                opponentMode = AIType.LANCE;
            }

            if (str.ToLower().IndexOf("richard") != -1)
            {
                opponentModel = addOnMoustache;
                opponentMode = AIType.RICHARD;
            }

            if (str.ToLower().IndexOf("bouncer") != -1)
            {
                opponentModel = addOnArms;
                opponentMode = AIType.BOUNCER;
            }
        }

        /// <summary>
        /// Reads the menu choice as keywords inside str. Only words found change saveData, except
        /// championship, which is always set true or false.
        /// </summary>
        public void StartLevel(string str, double timeinMilli)
        {
            camInputX = 0;
            camInputY = 0;
            state = LevelState.Demo;
            // Resetting the stick offsets and entering Demo starts the camera fly-in from this
            // timestamp.
            crowdVol.fadeIn(10.0f, 0.003f, " start race");

            startTimeInMilliSecs = timeinMilli;
            if (str.IndexOf("one player") != -1)
            {
                saveData.twoPlayer = false;
            }
            if (str.IndexOf("two player") != -1)
            {
                saveData.twoPlayer = true;
            }

            if (str.IndexOf("circle") != -1)
            {
                saveData.spiral = false;
                saveData.Radius = 200;
            }
            if (str.IndexOf("spiral") != -1)
            {
                saveData.spiral = true;
                saveData.Radius = 60;
            }
            if (str.IndexOf("championship") != -1)
            {
                saveData.championship = true;
            }
            else saveData.championship = false;

            // When more than one group word appears, the later check wins: gold over silver over
            // bronze.
            if (str.IndexOf("bronze")!=-1)
            {
                saveData.champGroup = 0;
            }
            if (str.IndexOf("silver") != -1)
            {
                saveData.champGroup = 1;
            }
            if (str.IndexOf("gold") != -1)
            {
                saveData.champGroup = 2;
            }


            // Must come last because it reads saveData.championship, which is set above.
            CreatePlayers();

        }

        #region Update and Draw

        /// <summary>
        /// Updates the crowd volume, the players and the camera, and counts down the time remaining.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // The crowd volume keeps fading even in menu states, which return just after this.
            crowdVol.Update( gameTime );

            switch (state)
            {
                case LevelState.Menu:
                case LevelState.ShowLeague:
                case LevelState.BestTimes:
                    return;
            }

            // Once the player is past 30 blocks, the crowd swells when the two positions are
            // within 0.01 of each other.
            float deltaX = Player.Position.X - Player2.Position.X;
            if ( Player.Position.X > blockWidth*30 && Math.Abs( deltaX ) < 0.01f )
            {
                crowdVol.fadeIn( 3.0f, 0.01f, "overtake" );
            }

            //update time by adding total time to game Time
            timeRemaining -= gameTime.ElapsedGameTime;

            // Pausing stops only the players. The time remaining still counts down and the camera
            // is still recomputed.
            if (PlatformerGame.paused == false)
            {
                player.Update( gameTime );

                player2.Update( gameTime );
            }

            SetCameraMatrix(gameTime);
        }

        public void StartNewLife()
        {
            // Only the first player is reset.
            Player.Reset();
        }

        static public void ChampionshipResults()
        {
            // Scores one championship round: the real race decides two entries, and every other
            // pairing from the same rounds row is settled by a coin flip. Each entry earns 5 for a
            // win and 0 for a loss, added to its total.
            if (!saveData.championship)
                return;
            int number = PlatformerGame.champs.Count;
            int index = saveData.champRound / 3;

            int[] games = new int[5];
            for (int i = 0; i < number; i++)
            {
                PlatformerGame.champs[i].score = 0;
            }

            // Entries are visited in index order, so for each pair the lower index is decided
            // first and its partner gets the opposite result.
            for (int i = 0; i < number; i++)
            {
                if (whoWon == PlatformerGame.champs[i].player)
                {
                    games[i] = 1;
                    PlatformerGame.champs[i].score = 5;
                }
                else if (whoLost == PlatformerGame.champs[i].player)
                {
                    games[i] = -1;
                }
                else
                {
                    //draw game
                    if (games[rounds[index, i]] > 0)
                    {
                        // Its partner already won, so this entry loses.
                        games[i] = -1;
                    }
                    else if (games[rounds[index, i]] < 0 || random.Next(1000) >= 500)
                    {
                        // Wins if its partner already lost, or, when the partner is still
                        // undecided, if random.Next(1000) gives 500 or more, an even chance.
                        PlatformerGame.champs[i].score = 5;
                        games[i] = 1;
                    }
                    else
                    {
                        games[i] = -1;
                    }
                }

            }

            // score holds only this round's points, so total builds up across rounds.
            for (int i = 0; i < number; i++)
            {
                PlatformerGame.champs[i].total += PlatformerGame.champs[i].score;
            }
        }

        /// <summary>
        /// The fixed seed makes the simulated results repeat in the same order on every run.
        /// </summary>
        static public Random random = new Random( 354668 );

        /// <summary>
        /// Draw everything in the level from background to foreground.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Matrix mat = Matrix.Identity;

            // Order: tiles with coins and debug axes, players, stadium and sky, then the blimp and
            // any countdown model.
            DrawTiles(spriteBatch);

            Player.Draw(gameTime);
            
            Player2.Draw(gameTime);

            PlatformerGame.DrawModel(Stadium, mat);
            
            PlatformerGame.DrawModel(Sky, mat);

            // The blimp circles the world Y axis at one turn per 2π × 9000 ms, about 56.5 s.
            float angle = (float)PlatformerGame.TotalMilliseconds / 9000;
            // Sets the blimp's heading: 1.8 × π/2, about 162° about Up.
            Matrix mat2 = Matrix.CreateFromAxisAngle(mat.Up, 1.8f * 3.141592f / 2);

            mat = Matrix.Multiply(mat, mat2);
            // Map 4 flies the blimp 50 units higher.
            mat.Translation = blimpPos;
            if ( saveData.currentmap == 4 )
            {
                mat.Translation = blimpPos2;
            }
            
                // Multiplying by this rotation also turns the translation row, so the blimp moves
                // around the Y axis instead of spinning in place.
                mat2 = Matrix.CreateFromAxisAngle(mat.Up, angle);
                
            mat = Matrix.Multiply(mat, mat2);
            PlatformerGame.DrawModel(Blimp, mat);

            if (state == LevelState.CountDown)
            {

                // Counts from the end of the fly-in. 0–1000 ms shows Start3, 1000–2000 Start2,
                // 2000–3000 Start1, and past 3000 the race starts.
                int time = (int)(PlatformerGame.TotalMilliseconds - startTimeInMilliSecs);

                Matrix matcamera = calcTweenMatrix(player.Position.X);

                // The inverse view is the camera's world frame, turned 90° about its Up so the
                // model faces the camera.
                matcamera = Matrix.Invert(cameraMatrix);
                Matrix m = Matrix.CreateFromAxisAngle(matcamera.Up, (float)Math.PI / 2);
                matcamera = Matrix.Multiply(matcamera, m);

                float max = 0;
                Model countdownModel =null;

                // Starts the race once: the pistol plays, state becomes Race so this block stops
                // running, the winner fields clear, and raceStartTimeInMilliSecs is recorded.
                if (time > 3000)
                {
                    beepIndex = 3;
                    pistolSound.Play(1, 1, 0);

                    state = LevelState.Race;
                    whoWon = null;
                    whoLost = null;
                    raceStartTimeInMilliSecs = PlatformerGame.TotalMilliseconds;
                }
                else if (time > 2000)
                {
                    // Beeps only when arriving from the previous second, then moves beepIndex on
                    // so later frames in this second stay silent.
                    if ( beepIndex == 3 )
                        beepSound.Play(1, 1, 0);
                    beepIndex = 4 ;

                    // The squared fraction of the current second, so a model starts near the
                    // camera and speeds up as it moves away.
                    max = (float)(time - 2000) / 1000;
                    max = max * max;
                    countdownModel = Start1;
                }
                else if (time > 1000)
                {
                    if (beepIndex == 2)
                        beepSound.Play(1, 1, 0);
                    beepIndex = 3;

                    max = (float)(time - 1000) / 1000;
                    max = max * max;
                    countdownModel = Start2;
                }
                else if ( time >= 0)
                {
                    if (beepIndex != 2)
                        beepSound.Play( 1, 1,0);
                    beepIndex = 2;

                    max = (float)time / 1000;
                    max = max * max;
                    countdownModel = Start3;

                }
                // For the first ~173 ms of each second (max < 0.03), the model wobbles up to
                // ±0.015 rad about the camera's Right axis instead.
                if (max < 0.03f)
                {
                    max = (float) Math.Abs( Math.Cos( max * 999 ) ) * 0.03f;
                    m = Matrix.CreateFromAxisAngle(matcamera.Right, max-0.015f);
                    matcamera = Matrix.Multiply(matcamera, m);

                }

                // Sits (100 − 80 × (1 − max)) units ahead of the eye, from 20 at the start of a
                // second to 100 at its end; max 0.5 gives 60.
                matcamera.Translation = cameraMatrixTrans.Translation + cameraMatrixTrans.Forward * (100.0f - 80.0f * (1.0f - max));

                if (countdownModel != null)
                PlatformerGame.DrawModel(countdownModel, matcamera);

            }

            
        }

        /// <summary>
        /// Gives the height change from the block containing x to the next one, in unscaled units.
        /// x &lt; 0 gives 0.
        /// </summary>
        public static float calcDY(float x)
        {
            float dy = 0;
            if (x >= 0)
            {

                // Block index with the same wrap as calcTweenMatrix, so the step after the last
                // wrapped block goes back to block 0.
                int i = (int)(x / blockWidth);
                i = i % ( blockCount - 1 );

                int i2 = i + 1;
                i2 = i2 % (blockCount - 1);

                Matrix m1 = mats[i];
                Matrix m2 = mats[i2];

                float dy1 = m1.Translation.Y;
                float dy2 = m2.Translation.Y;

                // Dividing by TrackScale undoes the scaling the constructor applied to positions.
                dy = (dy2 - dy1)/TrackScale;
            }

            return dy;
        }
        /// <summary>
        /// Turns a track position into a frame between two blocks. For example, x = 100 gives block
        /// 1 and fraction 0.5625, a blend of mats[1] and mats[2]. x &lt; 0 gives Identity.
        /// </summary>
        public static Matrix calcTweenMatrix(float x)
        {
            if (x >= 0)
            {

                // The fraction is taken before the wrap, so it stays in [0, 1) for any block
                // number.
                int i = (int)(x / blockWidth);
                float fr = x / blockWidth - i;
                i = i % (blockCount - 1);

                int i2 = i + 1;
                i2 = i2 % (blockCount - 1);

                Matrix result;

                Matrix m1 = mats[i];
                Matrix m2 = mats[i2];

                // Blends every element linearly, so the result lies between the two block frames
                // without being renormalized.
                Matrix.Lerp(ref m1, ref m2, fr, out result);
                
                return result;
            }
            else
                return Matrix.Identity;
        }
        


        #region debug 3D
        private static void InitDebugEffect()
        {
        }

        private void InitDebugEffectCamera()
        {
        }


        /// <summary>
        /// Queues a frame for drawAllDebugMats, which draws the queue at the end of DrawTiles and
        /// then clears it.
        /// </summary>
        private void drawMatrix(Matrix mat)
        {
            DebugMats.Add(mat);
        }

        /// <summary>
        /// Draws each queued frame as three 15-unit axis lines from its position: Right in red, Up
        /// in green and Forward in blue. It uses the current view and a 45° projection.
        /// </summary>
        private void drawAllDebugMats()
        {
            if (DebugMats.Count == 0)
                return;

            short[] indexData = new short[6 * DebugMats.Count];
            VertexPositionColor[] vertexData = new VertexPositionColor[4 * DebugMats.Count];

            // Each matrix has four vertices, origin plus three axis tips, and six indices that
            // pair the origin with each tip.
            for (int i = 0; i < DebugMats.Count; i++)
            {
                indexData[i * 6] = (short)(i * 4);
                indexData[i * 6 + 1] = (short)(i * 4 + 1);
                indexData[i * 6 + 2] = (short)(i * 4);
                indexData[i * 6 + 3] = (short)(i * 4 + 2);
                indexData[i * 6 + 4] = (short)(i * 4);
                indexData[i * 6 + 5] = (short)(i * 4 + 3);

                vertexData[i * 4] = new VertexPositionColor(DebugMats[i].Translation, Color.White);
                vertexData[i * 4 + 1] = new VertexPositionColor(DebugMats[i].Translation + (DebugMats[i].Right * 15), Color.Red);
                vertexData[i * 4 + 2] = new VertexPositionColor(DebugMats[i].Translation + (DebugMats[i].Up * 15), Color.Green);
                vertexData[i * 4 + 3] = new VertexPositionColor(DebugMats[i].Translation + (DebugMats[i].Forward * 15), Color.Blue);
            }

            VertexDeclaration Declaration = VertexPositionColor.VertexDeclaration;


            // A fresh effect is made on every call that has queued frames.
            BasicEffect DebugEffect = new BasicEffect(PlatformerGame.graphics.GraphicsDevice);

            DebugEffect.Alpha = 1;
            DebugEffect.VertexColorEnabled = true;
            DebugEffect.TextureEnabled = false;

            Viewport viewport = PlatformerGame.graphics.GraphicsDevice.Viewport;
            float aspectRatio = (float)viewport.Width / (float)PlatformerGame.graphics.GraphicsDevice.Viewport.Height;
            Matrix View = cameraMatrix;
            Matrix Projection = Matrix.CreatePerspectiveFieldOfView(
                               MathHelper.ToRadians(45),
                               aspectRatio,
                               1.0f, 10000.0f);


            DebugEffect.World = Matrix.Identity;
            DebugEffect.View = View;
            DebugEffect.Projection = Projection;

            DebugEffect.VertexColorEnabled = true;

            PlatformerGame.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            foreach (EffectPass pass in DebugEffect.CurrentTechnique.Passes)
            {
                pass.Apply();


                // A LineList uses two indices per line, so 6 indices per matrix draw 3 lines.
                PlatformerGame.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.LineList,
                                                                 vertexData, 0,
                                                                 4 * DebugMats.Count,
                                                                 indexData, 0, 3 * DebugMats.Count, Declaration);
            }


            // Clearing here means a frame must be queued again each frame to stay visible.
            DebugMats.Clear();
        }

        #endregion


        #endregion

        /// <summary>
        /// Draws each tile in the level.
        /// </summary>
        private void DrawTiles(SpriteBatch spriteBatch)
        {
            // Grows once per call, so coins spin with draw rate rather than game time.
            coinAngle = coinAngle + 0.04f;
            int left = 0;

            // Stops before the last block, matching the blockCount - 1 wrap used elsewhere.
            int right = blockCount - 1;

            for (int i = left; i < right; i++)
            {
                if (i < 0)
                    continue;

                char mapTile = map[i];
                int coin = coins[i];

 
                // rotate blocks which are set in dyaw
                if (PlatformerGame.paused == false)
                    if (tiles[i].dyaw != 0)
                    {
                        // Turns an active block by dyaw per unpaused frame. It stops exactly at π
                        // when turning up or at 0 when turning down, so a block only flips between
                        // those two angles.
                        tiles[i].yaw = tiles[i].yaw + tiles[i].dyaw;
                        if (tiles[i].dyaw > 0 && tiles[i].yaw > Math.PI)
                        {
                            tiles[i].yaw = (float)Math.PI;
                                tiles[i].dyaw = 0;
                            
                        }
                        if (tiles[i].dyaw < 0 && tiles[i].yaw < 0)
                        {
                            tiles[i].yaw = 0;
                                tiles[i].dyaw = 0;
                            
                        }
                        switch (mapTile)
                        {
                            // Each colour has its own matrix list. PlatformerGame.redIndex and the
                            // matching maps give this block's slot in it. The turn is always built
                            // from the untouched original, so it never builds up.
                            case 'R':
                                Matrix tmat = PlatformerGame.matsRedOriginal[PlatformerGame.redIndex[i]];
                                Vector3 tv = tmat.Translation;
                                Vector3 axis = tmat.Forward;
                                axis.Normalize();
                                Matrix amat = Matrix.CreateFromAxisAngle(axis, tiles[i].yaw);
                                tmat = Matrix.Multiply(tmat, amat);
                                // Putting the original position back makes the block turn in place
                                // about its own Forward axis.
                                tmat.Translation = tv;
                                PlatformerGame.matsRed[PlatformerGame.redIndex[i]] = tmat;
                                break;
                            case 'G':
                                tmat = PlatformerGame.matsGreenOriginal[PlatformerGame.greenIndex[i]];
                                tv = tmat.Translation;
                                axis = tmat.Forward;
                                axis.Normalize();
                                amat = Matrix.CreateFromAxisAngle(axis, tiles[i].yaw);
                                tmat = Matrix.Multiply(tmat, amat);
                                tmat.Translation = tv;
                                PlatformerGame.matsGreen[PlatformerGame.greenIndex[i]] = tmat;
                                break;
                            case 'B':
                                tmat = PlatformerGame.matsBlueOriginal[PlatformerGame.blueIndex[i]];
                                tv = tmat.Translation;
                                axis = tmat.Forward;
                                axis.Normalize();
                                amat = Matrix.CreateFromAxisAngle(axis, tiles[i].yaw);
                                tmat = Matrix.Multiply(tmat, amat);
                                tmat.Translation = tv;
                                PlatformerGame.matsBlue[PlatformerGame.blueIndex[i]] = tmat;
                                break;
                            case 'Y':
                                tmat = PlatformerGame.matsYellowOriginal[PlatformerGame.yellowIndex[i]];
                                tv = tmat.Translation;
                                axis = tmat.Forward;
                                axis.Normalize();
                                amat = Matrix.CreateFromAxisAngle(axis, tiles[i].yaw);
                                tmat = Matrix.Multiply(tmat, amat);
                                tmat.Translation = tv;
                                PlatformerGame.matsYellow[PlatformerGame.yellowIndex[i]] = tmat;
                                break;
                            default: break;
                        }
                    }

                // Block 0 draws the start box scaled by TrackScale. The zero-angle rotations leave
                // the matrix unchanged.
                if (i == 0)
                {
                    Matrix cmat = mats[i];
                    Vector3 cv = cmat.Translation;

                    Matrix wiggleMat;
                    wiggleMat = Matrix.CreateFromAxisAngle(cmat.Forward, 0);
                    cmat = Matrix.Multiply(cmat, wiggleMat);


                    Matrix matScale = Matrix.CreateScale(TrackScale);
                    cmat = Matrix.Multiply(cmat, matScale);
                    cmat.Translation = cv;

                    PlatformerGame.DrawModel(startBox, cmat);

                    wiggleMat = Matrix.CreateFromAxisAngle(cmat.Up, 0);
                    cmat = Matrix.Multiply(cmat, wiggleMat);
                    cmat.Translation = cv;


                    // Until there is a winner, the start block shows the start sign. Once either
                    // player is past 3200 (50 blocks), it shows the wreath instead, and after a
                    // win it shows neither.
                    if (whoWon == null)
                    {
                        if (Player.Position.X > 3200f || Player2.Position.X > 3200f)
                        {

                                cmat = mats[i];

                                // The wreath spins 0.1 rad per frame about the block's Up axis.
                                wreathRot += 0.1f;
                                cmat.Translation = cv;
                                wiggleMat = Matrix.CreateFromAxisAngle(cmat.Up, wreathRot);
                                cmat = Matrix.Multiply(cmat, wiggleMat);
                                cmat = Matrix.Multiply(cmat, matScale);
                                cmat.Translation = cv;
                                // It bobs 3–13 units above the block along Up, following cos(0.7 ×
                                // wreathRot).
                                cmat.Translation += cmat.Up * (8 + (float)Math.Cos(wreathRot * 0.7f) * 5);

                                PlatformerGame.DrawModel(addOnWreath, cmat);


                        }
                        else
                        {
                            PlatformerGame.DrawModel(StartSign, cmat);
                        }
                    }
                    
                }

                // Coins take the block frame, spin about its Up axis by coinAngle and scale by
                // TrackScale, keeping the block's position.
                if (coin != 0)
                {
                    Matrix coinMat = mats[i];
                    Vector3 v = coinMat.Translation;
                    Matrix wiggleMat;
                    Matrix matScale = Matrix.CreateScale(TrackScale);


                    wiggleMat = Matrix.CreateFromAxisAngle(coinMat.Up, coinAngle);

                    coinMat = Matrix.Multiply(coinMat, wiggleMat);
                    coinMat = Matrix.Multiply(coinMat, matScale);
                    coinMat.Translation = v;
                    Matrix cmat;

                    cmat = coinMat;
                    // Coins sit 10 scaled units above the track (code 1), below it (code 2), or
                    // both (code 3). They all spin with coinAngle.
                    cmat.Translation = cmat.Translation + coinMat.Up * 10 * TrackScale;

                    Matrix cmat2 = coinMat;
                    cmat2.Translation -= coinMat.Up * 10 * TrackScale;
                    // Code 1 draws the upper coin, code 2 the lower, and code 3 both, matching
                    // what EatCoin allows to be taken from each side.
                    switch (coin)
                    {
                        case 1:
                            PlatformerGame.DrawModel(Level.coin, cmat);
                            break;

                        case 2:
                            PlatformerGame.DrawModel(Level.coin, cmat2);
                           
                            break;

                        case 3:
                            PlatformerGame.DrawModel(Level.coin, cmat);

                            PlatformerGame.DrawModel(Level.coin, cmat2);
                            
                            break;
                    }
                   

                }

            }
            // Runs each frame after the tiles, so queued debug axes draw on top of this frame's
            // track.
            InitDebugEffectCamera();
            drawAllDebugMats();
        }
    }
}
