/*
 * Runs one racer's block as it hops along the track, one block per bounce. Each Update does two
 * things: it reads input for a human player or runs DoAI for the computer opponent in one-player
 * mode, then calls ApplyPhysics. ApplyPhysics counts down a bounce lasting `ticks` frames, and
 * when that reaches zero it snaps the block onto a track block. It then checks that the side
 * facing down matches that block's colour and sets the next bounce length from calcBounceTicks.
 * Flipping to the other side of the track is a separate rotation run by ApplyFlip, which can knock
 * the opponent through BounceOtherPlayer. State is shared through the static Level fields, the
 * static sounds and the opponent, found as level.Player or level.Player2 by index.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace rock_a_block
{
    public class Player
    {
        /// <summary>
        /// Static, so both players share it; every LoadContent call loads it again. Player one
        /// plays it five ticks before each landing.
        /// </summary>
        public static SoundEffect bounceSound;
        public static SoundEffect bounceSoundP1;
        /// <summary>
        /// Player two's bounce sound, played five ticks before each of its landings.
        /// </summary>
        public static SoundEffect bounceSoundP2;
        /// <summary>
        /// Played when BounceOtherPlayer knocks the opponent.
        /// </summary>
        public static SoundEffect clang;
        public static SoundEffect turboSound;
        public static SoundEffect coinSound;
        /// <summary>
        /// Set true by Reset and read through IsAlive.
        /// </summary>
        bool isAlive;
        //  rock a block stuff
        public int BestRun;
        /// <summary>
        /// Counts landings on a wrong colour; DoAI's mercy rule compares it against a limit for the
        /// map.
        /// </summary>
        public int mistakes;
        /// <summary>
        /// X is the distance along the track; the block under the player is floor(X / blockWidth).
        /// </summary>
        private Vector2 position;
        /// <summary>
        /// Offset built up from Velocity while falling, added on top of position for drawing only.
        /// </summary>
        Vector2 deathposition;
        public Vector2 RenderPosition
        {
            get
            {
                return position + deathposition;
            }
        }
        private float timeSinceShoot = 0.0f;

        /// <summary>
        /// Used as the falling speed; each falling frame adds it to deathposition.
        /// </summary>
        private Vector2 velocity;

        public bool IsAlive
        {
            get { return isAlive; }
        }


        SpriteEffects flip;

        AnimationPlayer sprite;

        #region Physics
        //=========================================================
        public int champIndex;
        bool slide;
        /// <summary>
        /// Rotation of the block around the track's direction; its quarter-turn count picks which
        /// coloured side faces down at landing.
        /// </summary>
        public float angle;
        /// <summary>
        /// Grows by bounceDAngle each tick, so it gains PI/2 per bounce; Draw uses |sin(2 *
        /// bounceAngle)| for hop height, which goes from 0 up to 1 and back to 0 once per bounce.
        /// </summary>
        float bounceAngle;
        public int ticks;
        /// <summary>
        /// Rotation per tick, ±PI/(2 * remaining ticks), so that the rest of a bounce turns the
        /// block exactly a quarter.
        /// </summary>
        float dangle;
        /// <summary>
        /// Buffered rotation request: 1 or -1 is applied at the next landing, and 0 means none.
        /// </summary>
        float nextDangle;
        float bounceDAngle;
        /// <summary>
        /// X advance per tick, about blockWidth / ticks, so one bounce moves exactly one block; 0
        /// means bouncing in place.
        /// </summary>
        float dx;
        /// <summary>
        /// Allows one rotation per bounce; presses after that are buffered in nextDangle.
        /// </summary>
        bool movedThisTurn;
        /// <summary>
        /// Negative gap to the human player; when the AI drops further behind than this, it flips
        /// and rerolls the gap. Next(512) gives 0..511, so boostAt is -575..-64, and maps 1 and 2
        /// subtract another 192.
        /// </summary>
        float boostAt;
        /// <summary>
        /// Makes sure the AI's start-line flip chance is rolled only once a race.
        /// </summary>
        bool startChanceRolled;
        /// <summary>
        /// Set at landing when the side facing down does not match the block colour.
        /// </summary>
        bool fall;
        Texture2D colbox;
        /// <summary>
        /// Countdown, in AI decisions, to the AI's next voluntary flip.
        /// </summary>
        int flipNext = 7;
        /// <summary>
        /// Coins needed to earn one extra turbo.
        /// </summary>
        int coinsForTurbo = 4;
        /// <summary>
        /// Turbos held at the start of a race.
        /// </summary>
        int startTurbo = 1;
        /// <summary>
        /// While positive, each landing decrements it and skips the colour check.
        /// </summary>
        int skipCheck;
        public float debugDY;

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        /// <summary>
        /// Speed level: a normal bounce lasts 34 - faster ticks, so a higher value means shorter
        /// bounces. Correct landings add 1 and mistakes take speed away.
        /// </summary>
        int faster;
        /// <summary>
        /// Also feeds BestRun and the add-on unlocks at fixed streak lengths.
        /// </summary>
        int correct = 0; // correct answers in a row
        /// <summary>
        /// Sets the pitch of the bounce sound; it rises with correct landings and wraps to 31 below
        /// zero.
        /// </summary>
        int correctBounceSound = 0;
        /// <summary>
        /// 0 is player one; 1 is player two, or the AI in one-player mode.
        /// </summary>
        public int index;
        bool errorLastTime = false;
        /// <summary>
        /// Key code of the input held last frame; an action fires only when the held input changes,
        /// so holding a button does not repeat it.
        /// </summary>
        int LastKey = 0;
        /// <summary>
        /// Increased on each DoAI call; gives the CRAZY opponent its changing flip interval.
        /// </summary>
        int tickRandom = 0;

        /// <summary>
        /// True while flipAngle lies between PI/2 and 1.5 PI, meaning the player is on the far
        /// side; it is passed to EatCoin.
        /// </summary>
        bool flipped;
        /// <summary>
        /// Side of the track: it rests at 0 or PI and rotates by flipDAngle each frame until it
        /// reaches flipAngleMax.
        /// </summary>
        float flipAngle;
        float flipAngleMax;
        float flipDAngle;

        /// <summary>
        /// Landings of turbo left; each landing uses one and adds 4 to faster, and a new turbo can
        /// start only when it is 0.
        /// </summary>
        int turboCounter;
        int turboBoosts;
        int coins;

        /// <summary>
        /// Counts correct landings; every fourth one, where GameTurn &amp; 3 == 1, adds
        /// accelerationBonus to faster.
        /// </summary>
        int GameTurn;
        /// <summary>
        /// Set to 2 on a knocked opponent; while positive, each AI decision uses one, and with a 74
        /// in 100 chance the AI skips steering.
        /// </summary>
        int concussion;

        public Model addOnModel;

        // AddOns
        int minSpeedBonus;
        /// <summary>
        /// Add-on bonuses, filled by setStats; their use is in calcBounceTicks, ApplyPhysics,
        /// GetInput and DoAI.
        /// </summary>
        int maxSpeedBonus;
        int turboBonusTime;
        int turboBonusSpeed;
        int accelerationBonus;
        int slowOpponent;

        /// <summary>
        /// Puts every bonus back to its default and then applies one add-on. Player one gets
        /// p1AddOn; player two gets p2AddOn only in two-player mode, so the AI keeps the defaults.
        /// </summary>
        private void setStats()
        {
            startTurbo = 1;  // no cap!
            coinsForTurbo = 4;
            minSpeedBonus = 0;
            maxSpeedBonus = 0;
            turboBonusTime = 0;
            accelerationBonus = 0;
            turboBonusSpeed = 0;
            slowOpponent = 0;

            AddOns addOn;
            if (index == 0) { 
                addOn = Level.p1AddOn;
            }
            else if (Level.saveData.twoPlayer)
            {
                addOn = Level.p2AddOn;
            }
            else
            {
                return;
            }

            // Effects in use: SKIS raises the speed after a stall to 6; EARS raises the speed cap
            // to 14; CAP makes turbo bounces 15 ticks and SUNGLASSES makes them 17. DAISY adds 3
            // turbo landings, DEVIL adds a tick to every opponent bounce, HOTROD adds speed every
            // fourth correct landing, SHARK starts with 2 turbos and XWING needs 3 coins.
            switch (addOn)
            {
                case AddOns.SKIS:
                    minSpeedBonus = 1;
                    break;
                case AddOns.EARS:
                    maxSpeedBonus = 1;
                    break;
                case AddOns.CAP:
                    turboBonusSpeed = 1; 
                    break;
                case AddOns.SUNGLASSES:
                    turboBonusSpeed = -1; 
                    break;
                case AddOns.DAISY:
                    turboBonusTime = 3;
                    break;
                case AddOns.DEVIL:
                    slowOpponent = 1;
                    break;
                case AddOns.HOTROD:
                    accelerationBonus = 1;  
                    break;
                case AddOns.SHARK:
                    startTurbo = 2; 
                    break;
                case AddOns.XWING:
                    coinsForTurbo = 3;
                    break;
            }
        }
        #endregion

        Level level;

        /// <summary>
        /// index must be set before Reset, because Reset calls setStats, which picks the add-on by
        /// index.
        /// </summary>
        public Player(Level level, int aindex, Model addOn)
        {
            addOnModel = addOn;
            index = aindex;
            fall = false;
            angle = 0.0f;
            bounceAngle = 0.0f;
            this.level = level;
            this.LoadContent();
            this.Reset();
        }

        /// <summary>
        /// Loads into static fields, so each new Player loads the same assets into them again.
        /// </summary>
        public void LoadContent()
        {
            colbox = Level.Content.Load<Texture2D>("colbox");
            bounceSound = Level.Content.Load<SoundEffect>("Sounds/bounce2");
            bounceSoundP1 = Level.Content.Load<SoundEffect>("Sounds/P1");
            bounceSoundP2 = Level.Content.Load<SoundEffect>("Sounds/P2");
            clang = Level.Content.Load<SoundEffect>("Sounds/clang");
            coinSound = Level.Content.Load<SoundEffect>("Sounds/coin");
            turboSound = Level.Content.Load<SoundEffect>("Sounds/turbo");
        }
        public void Reset()
        {
            mistakes = 0;
            BestRun = 0;
            setStats();
            // Same roll as in DoAI: the AI's first catch-up flip waits until it is 64 to 575
            // behind, or 256 to 767 behind on maps 1 and 2.
            boostAt = -Level.random.Next(512) - 64;
            if (Level.saveData.currentmap == 1) boostAt -= 192 ;
            if (Level.saveData.currentmap == 2) boostAt -= 192 ;
            startChanceRolled = false;
            coins = 0;
            turboBoosts = startTurbo;
            turboCounter = 0;
            faster = 10;
            // Player two starts half a turn round. ApplyPhysics adds 2 to its side index: angle PI
            // gives floor((2PI + 0.1) / PI) = 2, then (2 + 2) & 3 = 0, so both players start on
            // side 0.
            if (index == 0) angle = 0.0f;
            else angle = (float)Math.PI ;
            bounceAngle = 0.0f;
            dangle = 0.0f;
            bounceDAngle = 0.0f;
            fall = false;
            position.X = 0;
            position.Y -= 64; //start above track
            deathposition = new Vector2(0, 0);
            Velocity = Vector2.Zero;
            isAlive = true;
            // The first bounce lasts 34 ticks; bounceDAngle = PI/68, which adds up to PI/2 over
            // those ticks.
            ticks = 34;
            dangle = 0.0f;
            bounceDAngle = (float)Math.PI / (ticks*2.0f);
            dx = 0.0f;
            correct = 0;
            correctBounceSound = 0;
            // Player two starts on the other side of the track.
            if (index == 1) flipAngle = (float)Math.PI; 
        }

        /// <summary>
        /// Update the Player
        /// </summary>
        public void Update(GameTime gameTime)
        {

            // Coins are picked up once a bounce, at tick 15, from the block under the player and
            // the next one. The +1 in the block number keeps an X sitting right on a block
            // boundary from counting as the block before.
            if (ticks == 15)
            {
                int block = (int) Math.Floor((position.X + 1) / Level.blockWidth);
                if (level.EatCoin(block + 1, flipped))
                {
                    coinSound.Play(Level.saveData.sfxVolume, 1, 0);
                    coins++;
                }
                if (level.EatCoin(block, flipped))
                {
                    coinSound.Play(Level.saveData.sfxVolume, 1, 0);
                    coins++;
                }
                // Four coins by default, or three with XWING, turn into one turbo and the count
                // starts again.
                if (coins >= coinsForTurbo)
                {
                    turboBoosts++;
                    coins = 0;
                    // First-game tutorial hint, shown once, when the Level.tutorial stage is below
                    // 2 and no popup is open.
                    if (index == 0 && Level.saveGame.firstGame
                        && Level.tutorial < 2 && !Level.saveData.twoPlayer && !PlatformerGame.popup.active)
                    {
                        Level.tutorial = 2;
                        PlatformerGame.popup.Start("4 coins = extra turbo", "right trigger to turbo",false,true);
                    }
                }
            }
            if (ticks == 5 && index == 0)
            {
                // Pitch from -1 to 0.9375 follows the streak: correctBounceSound 20 gives 20/16 -
                // 1 = 0.25.
                bounceSound.Play(Level.saveData.sfxVolume*0.6f, ((correctBounceSound % 32)/16.0f) - 1, 0);
            }
            if (ticks == 5 && index == 1)
            {
                // Player two's pitch runs from 0 to 0.9375, repeating every 16 correct bounces.
                bounceSoundP2.Play(Level.saveData.sfxVolume*0.6f, ((correctBounceSound % 16) )/16.0f, 0);
            }

            // Player one always reads input; player two reads input in two-player mode and is run
            // by DoAI otherwise.
            if (Level.state == LevelState.Race)
            {
                if (Level.saveData.twoPlayer || index == 0) GetInput(gameTime);
                if (!Level.saveData.twoPlayer && index == 1) DoAI(gameTime);
            }
            else if (Level.state == LevelState.Winner)
            {
                // The winner keeps turning slowly to its next half-turn; dx = 0 stops it moving
                // along the track.
                if (Level.whoWon == this)
                {
                    if (flipAngle < Math.PI) flipAngleMax = (float) Math.PI ;
                    else flipAngleMax = (float) (Math.PI * 2);
                    flipDAngle = 0.02f;
                    dx = 0;
                    ApplyFlip(gameTime);
                }
            }
            else dx = 0;

            // The crowd gets louder once a racer is within 9 blocks of the end.
            if (Level.state == LevelState.Race && position.X >= Level.blockWidth * (Level.blockCount -9) && Level.whoWon == null)
            {
                Level.crowdVol.fadeIn(15.0f, 0.01f, "near finish ");
            }

            // Physics runs after input so that a rotation or turbo chosen this frame takes effect
            // this same frame.
            ApplyPhysics(gameTime);

            // Reaching the last block wins, but only for the first racer there, because whoWon
            // must still be null.
            if (Level.state == LevelState.Race && Level.whoWon == null && position.X >= Level.blockWidth * (Level.blockCount-1))
            {
                Level.crowdVol.fadeIn(5.0f, 0.01f, "near finish ");
                Player opponent = level.Player;
                if (index == 0)
                {
                    opponent = level.Player2;
                    if (!Level.saveData.twoPlayer && !Level.saveData.championship)
                    {
                        // beaten holds one bit per opponent type for each map. If opponentMode
                        // converts to 2, then bit 1 << 2 = 4 is set, and only a new bit forces a
                        // save.
                        if (( Level.saveGame.beaten[Level.saveData.currentmap-1] & (1<<(int)Level.opponentMode)) == 0)
                        {
                            Level.forceSave = true;
                            Level.saveGame.beaten[Level.saveData.currentmap-1] |= (1<<(int)Level.opponentMode);
                        }
                            // A one-player win on a map below 9 unlocks the next map, whose index
                            // is currentmap. A win on map 9 or above unlocks opponent 3 instead.
                            if (Level.saveData.currentmap < 9)
                            {
                                if (Level.saveGame.mapsLocked[Level.saveData.currentmap])
                                {
                                    PlatformerGame.popup.Start("you have unlocked", "a new track",false,false);
                                    Level.saveGame.mapsLocked[Level.saveData.currentmap] = false;
                                    Level.forceSave = true;
                                }
                            }
                            else
                            {
                                if (Level.saveGame.opponentsLocked[3])
                                {
                                    PlatformerGame.popup.Start(" you have unlocked", "a new opponent",false,false);
                                    Level.saveGame.opponentsLocked[3] = false;
                                    Level.forceSave = true;
                                }
                            }
                    }
                }

                Level.pistolSound.Play(1, 1, 0);
                Level.whoWon = this;
                Level.whoLost = opponent;
                Level.whenWon = PlatformerGame.TotalMilliseconds;
                // Race time runs from raceStartTimeInMilliSecs to this moment, in milliseconds.
                Level.raceTimeInMilliSecs = PlatformerGame.TotalMilliseconds - Level.raceStartTimeInMilliSecs;

                Level.state = LevelState.Winner;
                Level.ChampionshipResults();
            }

        }

        /// <summary>
        /// Gets player rotation, side flip and turbo commands from input.
        /// </summary>
        private void GetInput(GameTime gameTime)
        {
            // Get input state.
            GamePadState gamePadState;
            // Each player has its own gamepad, but both read the same keyboard: player one uses A,
            // S, D and W, and player two the arrow keys.
            if (index == 0) gamePadState = GamePad.GetState(Menu.controllingPlayer);
            else gamePadState = GamePad.GetState(Menu.controllingPlayer2);
            KeyboardState keyboardState = Keyboard.GetState();

            //  "IsButtonDown()" method simplifies handling controller-specific bindings
            bool right = false;
            bool left = false;
            bool swapSide = false;
            bool turbo = false;


            // `left` here sets LastKey to Keys.Right and gives a negative rotation below; `right`
            // gives a positive one.
            if (index == 0)
            {
                left = gamePadState.IsButtonDown(Buttons.LeftShoulder) ||
                                         gamePadState.IsButtonDown(Buttons.DPadRight) ||
                                         keyboardState.IsKeyDown(Keys.A);
            }
            else
            {
                left = gamePadState.IsButtonDown(Buttons.LeftShoulder) ||
                                        gamePadState.IsButtonDown(Buttons.DPadRight) ||
                                        keyboardState.IsKeyDown(Keys.Left);
            }


            // While ignoreInput is nonzero, flips and turbo are blocked, but rotation still works.
            if (PlatformerGame.ignoreInput == 0)
            {
                if (index == 0)
                {
                    swapSide = gamePadState.IsButtonDown(Buttons.LeftTrigger) ||
                               gamePadState.IsButtonDown(Buttons.B) ||
                               keyboardState.IsKeyDown(Keys.S);
                }
                else
                {
                    swapSide = gamePadState.IsButtonDown(Buttons.LeftTrigger) ||
                               gamePadState.IsButtonDown(Buttons.B) ||
                               keyboardState.IsKeyDown(Keys.Down);
                }

                if (index == 0)
                {
                    turbo = gamePadState.IsButtonDown(Buttons.RightTrigger) ||
                            gamePadState.IsButtonDown(Buttons.A) ||
                            keyboardState.IsKeyDown(Keys.W);
                }
                else
                {
                    turbo = gamePadState.IsButtonDown(Buttons.RightTrigger) ||
                            gamePadState.IsButtonDown(Buttons.A) ||
                            keyboardState.IsKeyDown(Keys.Up);
                }
                if (index == 0)
                {
                    if (!(gamePadState.IsButtonDown(Buttons.RightTrigger) ||
                          gamePadState.IsButtonDown(Buttons.A)))
                        if (keyboardState.IsKeyDown(Keys.W)) turbo = true;
                }
                else
                {
                    if (!(gamePadState.IsButtonDown(Buttons.RightTrigger) ||
                            gamePadState.IsButtonDown(Buttons.A)))
                        if (keyboardState.IsKeyDown(Keys.Up)) turbo = true;
                }
            }

            if (index == 0)
            {
                right = gamePadState.IsButtonDown(Buttons.RightShoulder) ||
                            gamePadState.IsButtonDown(Buttons.DPadLeft) ||
                            keyboardState.IsKeyDown(Keys.D);
            }
            else
            {
                right = gamePadState.IsButtonDown(Buttons.RightShoulder) ||
                            gamePadState.IsButtonDown(Buttons.DPadLeft) ||
                            keyboardState.IsKeyDown(Keys.Right);
            }

            if (right || left)
            {
                if (index == 0)
                {
                    // Debug trace for player one only.
                    System.Console.WriteLine(" input " + right + left + "+right " + ticks + "lastkey " + LastKey);
                }
            }
            // Fires once per press, while LastKey does not already show this input. When there are
            // more than 5 ticks left, rotation starts now: at ticks 20, PI/40 per tick for the
            // remaining 20 ticks gives PI/2. Otherwise it, or a second press in the same bounce,
            // is stored for the next landing.
            if (LastKey != (int) Keys.Left && right != false)
            {
                LastKey = (int) Keys.Left;
                if (!movedThisTurn)
                {
                    if (ticks > 5)
                    {
                        if (index == 0) System.Console.WriteLine("GO  Input LEFT " + right +" "+ left + " ticks " + ticks);
                        movedThisTurn = true;
                        dangle = (float)Math.PI / (ticks*2);
                    }
                    else
                    {
                        if (index == 0) System.Console.WriteLine("GO  Input LEFT ticks<2 so Store " + right + " " + left + " ticks " + ticks);
                        // -1 turns into a positive rotation at landing, so it matches the
                        // immediate case.
                        nextDangle = -1;
                    }
                }
                else
                {
                    nextDangle = -1;
                }
            }
            else if (LastKey != (int)Keys.Right && left != false)
            {
                LastKey = (int)Keys.Right;
                if (!movedThisTurn)
                {
                    if (ticks > 5)
                    {
                        if (index == 0) System.Console.WriteLine("GO  Input RIGHT " + right +" "+ left + " ticks " + ticks);
                        movedThisTurn = true;
                        dangle = -(float)Math.PI / (ticks*2);
                    }
                    else
                    {
                        if (index == 0) System.Console.WriteLine("GO  Input RIGHT ticks<2 so Store " + right + " " + left + " ticks " + ticks);
                        nextDangle = 1;
                    }
                }
                else
                {
                    nextDangle = 1;
                }
            }
            else if (turbo && LastKey != (int)Keys.Up && turboBoosts > 0 && turboCounter == 0)
            {
                LastKey = (int)Keys.Up;
                turboSound.Play(Level.saveData.sfxVolume, 1, 0);
                Level.crowdVol.fadeIn(10.0f, 0.01f, "turbo");
                turboCounter = 20 + turboBonusTime;
                turboBoosts--;
            }

            // Records what is held now, so releasing a button and pressing it again lets the
            // action fire again.
            if (right)
            {
                LastKey = (int)Keys.Left;
            }
            else if (left)
            {
                LastKey = (int)Keys.Right;
            }
            else if (turbo)
            {
                LastKey = (int)Keys.Up;
            }
            else
            {
                // 80 matches none of Left, Right or Up, so any of them can fire on the next press.
                LastKey = 80; //no problem there are normal keys higher than this
            }

            // A flip always goes to the next half-turn: from below PI it stops at PI, otherwise at
            // 2PI, which ApplyFlip turns back to 0.
            if (swapSide && flipAngle < Math.PI)
            {
                flipDAngle = 0.1f;
                flipAngleMax = (float) Math.PI;
            }
            else if (swapSide) 
            {
                flipDAngle = 0.1f;
                flipAngleMax = (float) (Math.PI * 2);
            }
        }

        /// <summary>
        /// Makes all of the AI's choices, as player two, against level.Player. Catch-up flips and
        /// turbos are checked every frame. Flips for its personality and its steering are decided
        /// once a bounce, at tick 14.
        /// </summary>
        private void DoAI(GameTime gameTime)
        {
            //place flip based on player position
            bool swapSide = false;
            Player AIOpponent;

            {
                AIOpponent = level.Player;
                // At the start line the AI may flip on maps after 2, with a chance, rolled once a
                // race, that grows with the map number, e.g. map 5 gives 20+15 = 35 percent.
                if (Position.X <= 0 && Level.saveData.currentmap > 2 && !startChanceRolled)
                {
                    startChanceRolled = true;
                    int chance = 0;
                    if (PlatformerGame.mainMenu.pressed.Contains("gold")) chance = 100;
                    else if (PlatformerGame.mainMenu.pressed.Contains("silver")) chance = 50;
                    else chance = 20 + Level.saveData.currentmap * 3;
                    if (Level.random.Next(100) < chance)
                    {
                        swapSide = true;
                    }
                }
                // Fallen further behind than boostAt allows: flip sides to escape a block, and
                // roll a new gap for next time.
                if (Position.X < AIOpponent.Position.X + boostAt)
                {
                    boostAt = -Level.random.Next(512) - 64;
                    if (Level.saveData.currentmap == 1) boostAt -= 192;
                    if (Level.saveData.currentmap == 2) boostAt -= 192;
                    swapSide = true;
                }
                // RICHARD also flips whenever it is more than 192 behind.
                if (Level.opponentMode == AIType.RICHARD)
                {
                    if (Position.X < AIOpponent.Position.X - 192f)
                    {
                        swapSide = true;
                    }
                }

                // A catch-up flip also spends a turbo when one is available and none is running.
                if (swapSide && turboBoosts > 0 && turboCounter == 0)
                {
                    turboSound.Play(Level.saveData.sfxVolume, 1, 0);
                    turboBoosts--;
                    turboCounter = 20 + turboBonusTime;
                }
            }
            tickRandom++;
            bool boost = false;
            //change colours at random
            if (ticks == 14)
            {
                if (Level.opponentMode == AIType.CRAZY)
                {
                    // CRAZY flips after a countdown that resets to 5 + tickRandom % 11, so 5 to 15
                    // bounces.
                    if (--flipNext == 0)
                    {
                        flipNext = 5 + (tickRandom % 11);
                        boost = true;
                    }
                }
                else if (Level.opponentMode == AIType.RICHARD)
                {
                    // RICHARD flips on every third check while it is more than 96 ahead and on the
                    // other side.
                    if (Position.X > level.Player.Position.X + 96f && !SameSide())
                    {
                        if (--flipNext == 0)
                        {
                            flipNext = 3;
                            boost = true;
                        }
                    }
                }
                else if (Level.opponentMode == AIType.BOUNCER)
                {
                    // BOUNCER flips when it is within 24 of the player on the other side, so the
                    // flip can land on the player.
                    if (Position.X > level.Player.Position.X - 24f 
                        && Position.X < level.Player.Position.X + 24f
                        && !SameSide())
                    {
                        boost = true;                        
                    }
                }
                else if (Level.opponentMode == AIType.LANCE)
                {
                    // For LANCE this sets flipNext to 1, so the same-side check below flips at
                    // once whenever LANCE is behind.
                    flipNext = 1;
                }
                // Behind on the same side: flip on every third check to get past.
                if (Position.X < level.Player.Position.X)
                {
                    if (SameSide())
                    {
                        if (--flipNext == 0)
                        {
                            flipNext = 3;
                            boost = true;
                        }
                    }
                 }

                // Starts a flip only if none is running, and aims for the next half-turn, as the
                // player's own flips do.
                if (boost && flipDAngle == 0)
                {
                    if (flipAngle < Math.PI)
                    {
                        flipDAngle = 0.1f;
                        flipAngleMax = (float)Math.PI;
                    }
                    else
                    {
                        flipDAngle = 0.1f;
                        flipAngleMax = (float)Math.PI * 2;
                    }
                }

                // A concussed AI most likely skips steering this bounce, and so may land on the
                // wrong colour.
                if (concussion > 0)
                {
                    concussion--;
                    if (Level.random.Next(100) > 25)
                    {
                        errorLastTime = true;
                        return;
                    }
                }

                // Allowed number of deliberate mistakes, higher on early maps: map 5 gives 3 + (6
                // >> 1) = 6.
                int showMercy = 3 + ((11 - Level.saveData.currentmap) >> 1);
                // Mistakes are made only near the player and at least 15 blocks past the previous
                // one. The chance is r percent: on map 5, if opponentMode converts to 2, r = 6 + 5
                // * 5 = 31.
                if (mistakes < showMercy &&
                        level.Player.Position.X < Position.X + Level.blockWidth &&
                        position.X > Level.blockWidth * mistakes * 15) //must be 15 blocks or more ahead of a mistake to get fixed for free
                {
                    int r = 11 - Level.saveData.currentmap;
                    r += 5 * (7 - (int)Level.opponentMode);
                    if (Level.random.Next(100) < r)
                    {
                        errorLastTime = true;
                        return;
                    }
                }

                //at this point AI can't be a jerk
                //unless AIPaceMakerSpeed is 0 which is human pace and we are stuck behind opponent
                //or opponentMode is 0 and we are stuck behind opponent

                if (Level.saveData.AIPaceMakerSpeed == 0 ||     //skip this check if AI in human speed mode
                    (Level.opponentMode == AIType.LANCE) &&           //skip this check if stumble and opponent close
                        faster == 13 && level.Player.Position.X < Position.X + Level.blockWidth) 
                {
                    errorLastTime = true;
                    return;
                }


                errorLastTime = false;
                // Targets the next block's colour, or the current block's when not moving forward.
                int block = (int) Math.Floor(position.X / Level.blockWidth);
                char colour = level.GetColour(block + 1);
                if (dx == 0) colour = level.GetColour(block);
                while (angle < 0)
                {
                    angle += (float) (Math.PI * 2);
                }
                float dAngle = angle % (float) (Math.PI * 2);
                // Quarter-turn index of the current angle; the +0.1 absorbs float drift just below
                // a boundary. Player two's side is offset by 2, as in ApplyPhysics.
                dAngle = (int) Math.Floor ((dAngle * 2 + 0.1) / Math.PI);
                int whichSide = (int) (dAngle + 2) & 3;
                // For each side, turn toward the matching colour, or keep dangle when it already
                // matches. The opposite colour needs two quarter-turns and just starts one
                // positive turn: on side 0, G turns positive, Y turns negative and B also turns
                // positive.
                switch (whichSide)
                {
                    case (0):
                        if (colour == 'G') dangle = (float)Math.PI / (ticks*2);
                        else if (colour == 'Y') dangle = -(float)Math.PI / (ticks*2);
                        else if (colour != 'R') dangle = (float)(Math.PI / (ticks*2));
                        break;
                    case (1):
                        if (colour == 'B') dangle = (float)Math.PI / (ticks*2);
                        else if (colour == 'R') dangle = -(float)Math.PI / (ticks*2);
                        else if (colour != 'G') dangle = (float)(Math.PI / (ticks*2));
                        break;
                    case (2):
                        if (colour == 'Y') dangle = (float)Math.PI / (ticks*2);
                        else if (colour == 'G') dangle = -(float)Math.PI / (ticks*2);
                        else if (colour != 'B') dangle = (float)(Math.PI / (ticks*2));
                        break;
                    case (3):
                        if (colour == 'R') dangle = (float)Math.PI / (ticks*2);
                        else if (colour == 'B') dangle = -(float)Math.PI / (ticks*2);
                        else if (colour != 'Y') dangle = (float)(Math.PI / (ticks*2));
                        break;

                }
            }
        }

        /// <summary>
        /// Wraps the difference in flipAngle into (-PI, PI]; within 0.3 PI (54 degrees) counts as
        /// the same side of the track.
        /// </summary>
        public bool SameSide()
        {
            Player opponent = level.Player;
            if (index == 0) opponent = level.Player2;
            float rotate = opponent.flipAngle - flipAngle;
            while (rotate<-Math.PI) rotate += (float)(Math.PI *2);
            while (rotate > Math.PI) rotate -= (float)(Math.PI * 2);
            Console.WriteLine("col dyaw " + rotate + "  i am index " + index);

            if (Math.Abs(rotate) > (float)(Math.PI * 0.3)) return false;
            return true;

        }

        /// <summary>
        /// Knocks the opponent over to the other side of the track. It does nothing while the
        /// opponent is running a flip at the normal rate, when the two are not on about the same
        /// side, or when they are 55 or more apart in X.
        /// </summary>
        public void BounceOtherPlayer(bool flipped)
        {

            Player opponent = level.Player;
            if (index == 0) opponent = level.Player2;
            //skip this check if bounce folks are cruising over me at speed but not jumpinng flipped around momentarily
            if (opponent.flipDAngle == 0.1f) return;

            float rotate = opponent.flipAngle - flipAngle ;
            while (rotate < -Math.PI) rotate += (float)(Math.PI * 2);
            while (rotate > Math.PI) rotate -= (float)(Math.PI * 2);
            Console.WriteLine("col dyaw " + rotate + "  i am index " + index);
            if (Math.Abs(rotate) > (float)(Math.PI * 0.3)) return;

            float distance = position.X - opponent.Position.X;
            Console.WriteLine("col distance " + distance + "  i am index " + index);
            if (Math.Abs(distance) >= 55f) return;

            Level.crowdVol.fadeIn(6.0f, 0.01f, "knock");
            clang.Play(Level.saveData.sfxVolume,1, 0);
            // The knocked AI most likely misses its steering for the next two bounces.
            opponent.concussion = 2;
            if (index == 0 || Level.saveData.twoPlayer)
            {
                if (Level.saveGame.opponentsLocked[2])
                {
                    PlatformerGame.popup.Start(" you have unlocked", "a new opponent", false, false);
                    Level.saveGame.opponentsLocked[2] = false;
                    Level.forceSave = true;
                }
            }
            // A knocked opponent near PI is pushed on to 2PI and one near 0 is pushed to PI;
            // either way it lands on the other side.
            if (opponent.flipAngle > Math.PI/2 && opponent.flipAngle < Math.PI*1.01f)
            {
                opponent.flipDAngle = 0.1f;
                opponent.flipAngleMax = (float)(Math.PI * 2);
            }
            else
            {
                opponent.flipDAngle = 0.1f;
                opponent.flipAngleMax = (float)Math.PI;
            }
        }

        /// <summary>
        /// Bounce length in ticks. Turbo sets a fixed 16, moved by CAP, SUNGLASSES and the
        /// opponent's DEVIL. Otherwise, with the slope clamped to ±4, it is 34 - faster +
        /// (int)nextDY, or the pacemaker speed for the AI. Example: faster 13 and nextDY 2.7 give
        /// 34 - 13 + 2 = 23; (int) cuts -2.7 to -2.
        /// </summary>
        public int calcBounceTicks(float nextDY)
        {
            int result;
            Player opponent = level.Player;
            if (index == 0) opponent = level.Player2;

            if (turboCounter > 0)
            {
                return 16 - turboBonusSpeed + opponent.slowOpponent;
            }

            // limit DY effect on speed a bit
            if (nextDY > 4.0f) nextDY = 4.0f;
            if (nextDY < -4.0f) nextDY = -4.0f;
            // Used only in the AI pacemaker branch below.
            int os = 0; //overall speed factor so river is 2 after first mistake is 1, after 2nd mistake is 0
            if (Level.saveData.currentmap == 1) os = 2;
            if (Level.saveData.currentmap == 2) os = 1;
            if (index == 1 && 
                Level.saveData.AIPaceMakerSpeed != 0 && 
                !Level.saveData.twoPlayer &&
                Level.opponentMode != AIType.LANCE) //bot level 0 uses human speed
            {
                result = Level.saveData.AIPaceMakerSpeed + (int)(nextDY) + os;
            } else {
                result = 34 - faster + (int)(nextDY);
            }
            // DEVIL on the opponent adds one tick to every bounce of this player, turbo included.
            result += opponent.slowOpponent;

            if (index == 0) System.Console.WriteLine(" next dy " + nextDY + " tick " + result+"faster "+faster);
            return result;
        }

        /// <summary>
        /// Called every frame while flipDAngle is positive. Knock checks run in two windows,
        /// shortly before the half-turn at PI and 0.2 to 0.4 before 2PI, and the angle stops at
        /// flipAngleMax.
        /// </summary>
        public void ApplyFlip(GameTime gameTime)
        {
            flipAngle += flipDAngle;
            if (flipAngle > 2.7415926f && flipAngle < 2.9415927f) BounceOtherPlayer(true);
            if (flipAngle > Math.PI * 2 - 0.4f && flipAngle < Math.PI * 2 - 0.2f) BounceOtherPlayer(true);
            if (flipAngle > flipAngleMax)
            {
                flipAngle = flipAngleMax;
                flipDAngle = 0;
                // A flip that finishes at 2PI is stored as 0, so the resting values stay 0 and PI.
                if (Math.Abs(flipAngle - Math.PI*2) < .05f) flipAngle = 0;
            }
            if (flipAngle>Math.PI*2) flipAngle -= (float) (Math.PI * 2);
        }

        /// <summary>
        /// Moves the block one tick through its bounce. When ticks reaches zero, it resolves the
        /// landing: colour check, speed change, coin and crowd effects, unlocks, the next bounce
        /// length and any buffered rotation.
        /// </summary>
        public void ApplyPhysics(GameTime gameTime)
        {
            Player opponent = level.Player;
            if (index == 0) opponent = level.Player2;

            //track flipped? needed to make dy come out the right way round!
            if (flipAngle > Math.PI / 2 && flipAngle < Math.PI * 1.5f) flipped = true;
            else flipped = false;

            if (flipDAngle > 0) ApplyFlip(gameTime);
            if (fall)
            {
                // Falling: gravity takes 0.1 from the Y velocity each frame, and only
                // deathposition moves.
                deathposition += Velocity;
                Velocity += new Vector2(0, -0.1f);
                Console.WriteLine(" fall velocity " + Velocity.Y + " death pos " + deathposition.Y);
            }
            else
            if (ticks > 0)
            {
                // In-flight step: X, angle and bounceAngle advance by their per-tick amounts.
                ticks--;
                if (!fall)
                {
                    position.X = position.X + dx;
                    angle += dangle;
                    bounceAngle += bounceDAngle;
                }
                if (ticks == 0)
                {

                    movedThisTurn = false;
                    // Snaps X to the start of the block reached; the +1 stops float drift just
                    // below a boundary from choosing the block before.
                    int whichBlock = (int)Math.Floor((position.X + 1) / Level.blockWidth);
                    position.X = whichBlock * Level.blockWidth;
                    if (whichBlock == 25 && index == 0 && !Level.saveData.twoPlayer 
                        && Level.saveGame.firstGame && !PlatformerGame.popup.active)
                    {
                        PlatformerGame.popup.Start("press start","to see controls",false,false);
                    }
                    if (whichBlock > 80 && index == 0 && !Level.saveData.twoPlayer 
                        && Level.saveGame.firstGame	&& Level.tutorial < 3 && !PlatformerGame.popup.active)
                    {
                        Level.tutorial = 3;
                        PlatformerGame.popup.Start("press left trigger","to flip sides",false,true);
                    }
                    char colourMe = level.GetColour(whichBlock);
                    char colourNext = level.GetColour(whichBlock + 1);
                    // slide is true when the landed block and the next one share a colour.
                    if (colourMe == colourNext) slide = true;
                    else slide = false;
                    float DYme=0;
                    // The track slope at X, scaled by hillScale, stretches or shortens the next
                    // bounce through calcBounceTicks.
                    DYme = Level.calcDY(position.X)*Level.saveData.hillScale;

                    debugDY = DYme;
                    dangle = 0;
                    while (angle < 0)
                    {
                        angle += (float) (Math.PI * 2);
                    }
                    float dAngle = angle % (float) (Math.PI * 2);
                    dAngle = (int) Math.Floor ((dAngle * 2 + 0.1) / Math.PI);
                    // Quarter-turn index of angle: for example, angle 1.5707 gives floor((3.1414 +
                    // 0.1) / PI) = 1.
                    int whichSide = (int)dAngle & 3;

                    if (index == 1) whichSide =( whichSide + 2) & 3;

                    if (skipCheck > 0) skipCheck--;
                    // The check is skipped while X <= 32, so the start block never counts as a
                    // mistake. Sides 0 to 3 must land on R, G, B and Y.
                    if (skipCheck == 0 && position.X > 32f) switch (whichSide)
                    {
                        //red side which is B(98,102,198) on the right
                        case (0):
                            if (colourMe == 'R') //R
                            {
                                //ok
                            }
                            else fall = true;
                            break;
                        //green side which is Y(255,234,76) on the right
                        case (1):
                            if (colourMe == 'G') //G
                            {
                                //ok
                            }
                            else fall = true;
                            break;
                        //blue side which is R(188,28,38) on the right
                        case (2):
                            if (colourMe == 'B') //B
                            {
                                //ok
                            }
                            else fall = true;
                            break;
                        //yellow side which is G(1,128,60) on the right
                        case (3):
                            if (colourMe == 'Y') //Y
                            {
                                //ok
                            }
                            else fall = true;
                            break;
                    }


                    KeyboardState keyboardState = Keyboard.GetState();
                    GamePadState gamePadState = GamePad.GetState(Menu.controllingPlayer);

                    //correct takes priority
                    bool accelerated = false;
                    //disable fall check from keyboard for now to replicate original behaviour
                    if (fall) mistakes++;

                    if (fall && Level.saveGame.firstGame && position.X < 384f
                        && !Level.saveData.twoPlayer && !PlatformerGame.popup.active)
                    {
                        PlatformerGame.popup.Start("use LB and RB", "to rotate your block", false, false);
                    }
                    // Stall mode, anywhere but the last block: the mistake clears the streak,
                    // drops faster to 5 (6 with SKIS) and sets dx to 0, so the block bounces in
                    // place on the same block.
                    if (!accelerated && Level.saveData.stallOnError && fall && whichBlock != Level.blockCount - 1)
                    {
                        //trigger impact crowd sound
                        if (position.X > 10 * Level.blockWidth && Level.state == LevelState.Race)
                        {
                            Level.crowdVol.fadeIn(5.0f, -0.01f, "made a mistake");
                        }
                        correct = 0;
                        correctBounceSound = 0;
                        fall = false;
                        faster = 5 + minSpeedBonus;
                        // A stalled mistake drops the speed back to 5, or 6 with the Skis'
                        // minSpeedBonus, never below 0.
                        if (faster < 0) faster = 0;
                        if (faster < -10) faster = -10;
                        ticks = calcBounceTicks(DYme);
                        dangle = 0;
                        bounceDAngle = (float) (Math.PI / (ticks*2.0));
                        dx = 0;
                    }
                    else
                    {

                        // something wrong - default die case
                        if (fall)
                        {
                            if (position.X > 10 * Level.blockWidth && Level.state == LevelState.Race)
                            {
                                Level.crowdVol.fadeIn(5.0f, -0.01f, "made a mistake");
                            }
                            correct = 0;
                            if (correct < 0) correct = 0;
                            faster--;
                            if (faster < 0) faster = 0;
                            correctBounceSound--;
                            if (correctBounceSound < 0) correctBounceSound = 31;

                            if (turboCounter > 0) turboCounter--;
                        }
                        else
                        {
                            // A correct landing adds to the streak only during a race, but it
                            // always adds speed.
                            if (Level.state == LevelState.Race)
                            {
                                correct++;
                                if (correct > BestRun) BestRun = correct;
                                correctBounceSound++;
                            }
                            GameTurn++;
                            faster++;
                            if ((GameTurn & 3) == 1) faster += accelerationBonus; //faster with advanced time drives
                            
                        }
                        fall = false;
                        level.SetDyaw(whichBlock, 0.1f);
                        // The block behind is passed on only when this player is not ahead of the
                        // opponent.
                        if (position.X <= opponent.Position.X) level.SetDY(whichBlock - 1, 0.1f);
                        // Turbo adds 4 speed. The cap below is applied after ticks is chosen, so a
                        // bounce computed once turbo has run out can use the uncapped speed.
                        if (turboCounter > 0)
                        {
                            turboCounter--;
                            faster += 4;
                        }

                        //proximity speed
                        if (opponent.Position.X > position.X && 
                            opponent.Position.X < position.X + 128f &&
                            SameSide())
                        {
                            ticks = Math.Max(opponent.calcBounceTicks(DYme), calcBounceTicks(DYme));
                            // The 0.001 surplus keeps the sum of ticks * dx from falling just
                            // short of a block width, so the snap at landing finds the next block.
                            dx = (Level.blockWidth+0.001f) / ticks; 
                            if (opponent.dx == 0.0f) dx = 0.0f;
                        }
                        else
                        {
                            ticks = calcBounceTicks(DYme);
                            dx = (Level.blockWidth + 0.001f) / ticks;
                        }
                        bounceDAngle = (float)(Math.PI / (ticks*2.0));
                    }

                    // Speed is capped at 13, or 14 with EARS; with no slope or turbo, that gives
                    // at least 34 - 13 = 21 ticks per bounce.
                    if (faster > 13+maxSpeedBonus) faster = 13+maxSpeedBonus;

                    if (correct > 30)
                    {
                        if (index == 0 || Level.saveData.twoPlayer) Level.crowdVol.fadeIn(5.0f, 0.002f, " 30 right in a row");
                    }

                    // Streak unlocks fire at exactly 50, 100, 200 and 297 in a row, each only
                    // while that add-on is still locked, and for the AI only in two-player mode.
                    if (correct == 50)
                    {
                        if (index == 0 || Level.saveData.twoPlayer)
                        {
                            if (Level.saveGame.addOnsLocked[4])
                            {
                                Level.saveGame.addOnsLocked[4] = false;
                                PlatformerGame.popup.Start("50 right in a row", "unlocked an add on", false, false);
                                Level.forceSave = true;
                            }
                        }
                    }

                    if (correct == 100)
                    {
                        if (index == 0 || Level.saveData.twoPlayer)
                        {
                            if (Level.saveGame.addOnsLocked[5])
                            {
                                Level.saveGame.addOnsLocked[5] = false;
                                PlatformerGame.popup.Start("100 right in a row", "unlocked an add on", false, false);
                                Level.forceSave = true;
                            }
                        }
                    }
                    if (correct == 200)
                    {
                        if (index == 0 || Level.saveData.twoPlayer)
                        {
                            if (Level.saveGame.addOnsLocked[6])
                            {
                                Level.saveGame.addOnsLocked[6] = false;
                                PlatformerGame.popup.Start("200 right in a row", "unlocked an odd on", false, false);
                                Level.forceSave = true;
                            }
                        }
                    }
                    if (correct == 300-3)
                    {
                        if (index == 0 || Level.saveData.twoPlayer)
                        {
                            if (Level.saveGame.addOnsLocked[7])
                            {
                                Level.saveGame.addOnsLocked[7] = false;
                                PlatformerGame.popup.Start("300 right in a row", "unlocked an add on", false, false);
                                Level.forceSave = true;
                            }
                        }
                    }

                    if (faster < -13) faster = -13;
                    // A rotation stored during the last ticks of the bounce starts now, spread
                    // over the new bounce's ticks: 1 gives a negative turn and -1 a positive one.
                    if (nextDangle == 1)
                    {
                        dangle = -(float)Math.PI / (ticks*2);
                        movedThisTurn = true;
                    }
                    if (nextDangle == -1)
                    {
                        dangle = (float)Math.PI / (ticks*2);
                        movedThisTurn = true;
                    }
                    nextDangle = 0;
                }
            }

        }

        /// <summary>
        /// Builds the block's world matrix from the track frame at X. It lifts the block by a base
        /// height plus |sin(2 * bounceAngle)|, turns it by flipAngle around Forward and by angle
        /// around Left, and squashes it near touch-down. The wreath and add-on use the same
        /// position without squash or tumble.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            Matrix scale = Matrix.CreateScale(1, 1, 3);
            Matrix calcBob = Level.calcTweenMatrix(Position.X);
            Vector3 sideOffset = calcBob.Translation;
            calcBob.Translation = (calcBob.Up * 7 + calcBob.Up * (float)(Math.Abs(Math.Sin(bounceAngle * 2f) * 10 * Level.saveData.playerScaleBounce))) * Level.TrackScale;
            Matrix flipRot = Matrix.CreateFromAxisAngle(calcBob.Forward, -flipAngle);
            calcBob = Matrix.Multiply(calcBob, flipRot);
            calcBob.Translation += sideOffset;
            Vector3 tCalc = calcBob.Translation;
            // Player two's rotation is shifted by PI to undo its starting angle of PI, so both
            // look the same at the start.
            if (index == 1) flipRot = Matrix.CreateFromAxisAngle(calcBob.Left, -angle + (float)Math.PI);
            else flipRot = Matrix.CreateFromAxisAngle(calcBob.Left, -angle);
            Matrix turnRot = Matrix.CreateFromAxisAngle(Vector3.UnitX, angle);
            float horizSquash = (float)Math.Abs(Math.Sin(bounceAngle * 2));
            // Squash starts when |sin| drops below bouncePhaseStart and is greatest, 0.5, at
            // touch-down. With bouncePhaseStart 0.4 and |sin| 0.1, it is (0.4 - 0.1) * 0.5 / 0.4 =
            // 0.375.
            horizSquash = horizSquash < Level.saveData.bouncePhaseStart ? (Level.saveData.bouncePhaseStart - horizSquash) * 0.5f / Level.saveData.bouncePhaseStart : 0;
            Vector3 scaleTransform1 = new Vector3(0, 0, horizSquash * Level.saveData.bounceWidenScale);
            // The widen and compress vectors are turned by angle before their axis parts set each
            // axis's scale: TrackScale + |widen| - |compress|.
            scaleTransform1 = Vector3.TransformNormal(scaleTransform1, turnRot);
            Vector3 scaleTransform2 = new Vector3(0, horizSquash * Level.saveData.bounceVerticalCompressScale,0);
            scaleTransform2 = Vector3.TransformNormal(scaleTransform2, turnRot);
            calcBob = Matrix.Multiply(calcBob, flipRot);
            scale = Matrix.CreateScale(Level.TrackScale + (float)Math.Abs(scaleTransform1.X) - (float)Math.Abs(scaleTransform2.X), Level.TrackScale + (float)Math.Abs(scaleTransform1.Y) - (float)Math.Abs(scaleTransform2.Y), Level.TrackScale + (float)Math.Abs(scaleTransform1.Z) - (float)Math.Abs(scaleTransform2.Z));
            calcBob = Matrix.Multiply(scale, calcBob);
            calcBob.Translation = tCalc;
            calcBob.M44 = 1;
            sideOffset = calcBob.Translation;
            PlatformerGame.DrawModel(Level.playerBox, calcBob);
            // The wreath and add-on take the block's position but only the flip rotation, so they
            // stay upright while the block tumbles.
            Matrix WinnerCalcBob = Level.calcTweenMatrix(Position.X);
            WinnerCalcBob.Translation = calcBob.Translation;
            Vector3 wt = calcBob.Translation;
            Matrix WinnerflipRot = Matrix.CreateFromAxisAngle(WinnerCalcBob.Forward, -flipAngle);
            WinnerCalcBob = Matrix.Multiply(WinnerCalcBob, WinnerflipRot);
            scale = Matrix.CreateScale(Level.TrackScale, Level.TrackScale, Level.TrackScale);
            WinnerCalcBob = Matrix.Multiply(scale, WinnerCalcBob);
            WinnerCalcBob.Translation = wt;
            if (Level.whoWon == this) PlatformerGame.DrawModel(Level.addOnWreath, WinnerCalcBob);

            if(addOnModel != null) PlatformerGame.DrawModel(addOnModel, WinnerCalcBob);
        }

        /// <summary>
        /// Draws nothing during the intro. Player one's icons run right from (50, 50) plus origin;
        /// player two's mirror them across a width of 1280 and run left. Coins come first and
        /// turbos after, 50 apart.
        /// </summary>
        public void DrawHud(Vector2 origin,SpriteBatch spriteBatch)
        {
            if (Level.state == LevelState.Intro) return;
            Vector2 iconPos = new Vector2(50,50);
			iconPos += origin;
            if (index == 1) iconPos.X = 1280 - iconPos.X - PlatformerGame.iconCoin.Width;
            for (int i=0; i<coins; i++)
            {
                spriteBatch.Draw(PlatformerGame.iconCoin, iconPos, Color.White);
                if (index == 0) iconPos.X += 50;
                else iconPos.X -= 50;
            }
            for (int i = 0; i < turboBoosts; i++)
            {
                spriteBatch.Draw(PlatformerGame.iconTurbo, iconPos, Color.White);
                if (index == 0) iconPos.X += 50;
                else iconPos.X -= 50;
            }
        }

    }
}
