/*
 * Builds a menu screen that shows a strip of ground and then drops physics blocks onto the scene
 * from above the view on a fixed schedule. Update counts down five separate timers and spawns one
 * block per timer. It then parks that timer at float.MaxValue so it never fires again. The
 * looping, muted video starts on the first Update that finds the screen Active. Once that has
 * happened, Draw pushes each new video frame onto the large black block, if that block has spawned
 * yet. Everything loaded through the local ContentManager is released together in UnloadContent.
 */
using System;
using System.Linq;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;


namespace PhysicsDemolition
{
    internal class OtherGamesMenuScreen : MenuScreen
    {
        // Fields
        private ContentManager _localContentManager;
        private const float _fadeInTotalTime = 2.0f;
        private float _fadeInTimer = _fadeInTotalTime;

        private float _videoLoadTimer = .5f;
        private bool _videoHasStartedPlaying= false;

        private MenuEntry _backMenuEntry = new MenuEntry("Back");

        private Texture2D _hsi;


        /// <summary>
        /// Seconds of Update time before each drop. With these values the order is the _hsi image
        /// at 3 s, its caption at 5 s, the steel filler at 6 s, the large video block at 8 s and
        /// its caption at 9 s.
        /// </summary>
        private float _timerHsiBlock = 3f;
        private float _timerHsiText = 5f;
        private float _timerFiller = 6f;
        private float _timerQuanozaBlock = 8f;
        private float _timerQuanozaText = 9f;
        /// <summary>
        /// Kept as a field so Draw can swap its texture for video frames. It stays null until its
        /// timer fires, and Draw checks for that.
        /// </summary>
        private PlainBlock _plainBlockQuanoza;

        #region Initialization

        public OtherGamesMenuScreen() : base("Other Games", true,false,16)
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(.5);

            _positionTopMenuItem = Dashboard.menuItemTopLeft_CreditsMenuScreen;
        }

        public override void Initialize()
        {
            base.Initialize();
            _camera.ConfigureForMenuUsage();
            // Created here rather than in LoadContent, so Initialize must run before LoadContent
            // or its Load calls reach a null manager.
            _localContentManager = new ContentManager(Game1.GameServices);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Ground at y 630, 1040 wide and 16 high, in the same collision category Cat2 as every
            // block spawned in Update.
            Ground ground = new Ground("LowerGround",630, 670, 1040, 16, false, false, true, 1f, Color.White, Color.White, Color.White, PhysicsSimulator, this, this.ScreenManager, CollisionCategory.Cat2);
            ground.Load(null);
            //blocks are drawn in first at the LAST element position
            _actors.Add(ground);


            // Back is wired straight to OnCancel and is the only menu entry on this screen.
            _backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(_backMenuEntry);

           _video = _localContentManager.Load<Video>(@"Content/Video/RenderSound-1");


            // Looped and muted, so the clip repeats for as long as the screen is up and adds no
            // sound over the menu.
            _videoPlayer.IsLooped = true;
            _videoPlayer.IsMuted = true;


           
           _hsi = _localContentManager.Load<Texture2D>(@"Content/Textures/Menus/hsi");
        }

        public override void UnloadContent()
        {
            // Unloading the local manager frees the video and the _hsi texture in one call.
            _localContentManager.Unload();
            Dispose();
            base.UnloadContent();
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Accept input from any player
            ControllingPlayer = null;

            // Check menu input
            //handled in base class
            base.HandleInput(input, gameTime);

        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Frame time in seconds, subtracted from every spawn timer below.
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            

            // Runs once. The flag stops Play from being called again, and the Active check holds
            // the video back while the screen is still in another state such as transitioning on.
            if (!_videoHasStartedPlaying&&this.ScreenState==ScreenState.Active)
            {
                _videoPlayer.Play(_video);

                _videoHasStartedPlaying = true;
            }

      
            // The timers tick on every Update whatever the screen state, so the drops are timed
            // from this screen's first Update.
            _timerHsiBlock -= delta;
            _timerHsiText -= delta;
            _timerFiller -= delta;
            _timerQuanozaBlock -= delta;
            _timerQuanozaText -= delta;



            //HSI BLOCK
            if (_timerHsiBlock < 0)
            {
                // The width follows from the fixed aspect ratio: 240 × 1.815 = 435.6 units.
                float aspect = 1.815f;
                float height = 240f;
                float width = height * aspect;
                PlainBlock block = new PlainBlock("hsi", 330f, -200f, width, height, PhysicsSimulator, this, this._screenManager, CollisionCategory.Cat2);
                
                block.Load(_hsi);






                // Inserting at the front keeps the ground at the end of _actors.
                _actors.Insert(0,block);



                // float.MaxValue minus a frame's delta stays far above zero, so this branch never
                // runs again.
                _timerHsiBlock = float.MaxValue;
            }
            

            //HSI TEXT
            if (_timerHsiText < 0)
            {

                PlainBlock block = new PlainBlock("hsiText", 320f, -200f, PhysicsSimulator, this, this._screenManager, "Horn Swaggle Islands", .85f, CollisionCategory.Cat2,false);
                block.Load(null);





                _actors.Insert(0, block);



                _timerHsiText = float.MaxValue;
            }


            //Filler
            if (_timerFiller < 0)
            {
              
             

                // A 165 by 55 red and orange steel rectangle, dropped from the same spot as the
                // captions.
                Block block = new Block("Filler", 320f, -200f, 165, 55, BlockStyle.Rectangle, Material.Steel, .5f, Color.Red, Color.Orange,false, true, BlockPersonality.Gerbil, null, PhysicsSimulator, this, this._screenManager, CollisionCategory.Cat2);
                block.Load(null);
             

                _actors.Insert(0, block);



                _timerFiller = float.MaxValue;
            }


            //QUANOZA BLOCK
            if (_timerQuanozaBlock < 0)
            {
                // Float division gives 1.333…, so the block is 440 × 4/3 ≈ 586.7 wide. It spawns
                // higher (y -700) and further right than the other blocks.
                float aspect = (float)4 / (float)3;
                float height = 440f;
                float width = height * aspect;
                _plainBlockQuanoza = new PlainBlock("quanoza", 860, -700f, width, height, PhysicsSimulator, this, this._screenManager, CollisionCategory.Cat2);

                // A 640×480 black placeholder with the same 4:3 shape, shown until Draw swaps in
                // video frames.
                Texture2D texture = DrawingHelper.CreateRectangleTexture(Game1.GraphicsDevice, 640, 480, Color.Black);
                _plainBlockQuanoza.Load(texture);




                _actors.Insert(0, _plainBlockQuanoza);



                _timerQuanozaBlock = float.MaxValue;
            }


            //QUANOZA TEXT
            if (_timerQuanozaText < 0)
            {

                PlainBlock block = new PlainBlock("quanozaText", 330, -200f, PhysicsSimulator, this, this._screenManager, "Visit othergames.example", .85f, CollisionCategory.Cat2,false);
                block.Load(null);





                _actors.Insert(0, block);



                _timerQuanozaText = float.MaxValue;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.SpriteFonts.MenuSpriteFont;
            // Drawn with the camera matrix, so the ground picture uses the same world coordinates
            // as the physics bodies.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, _camera.CameraMatrix);


            if (_videoHasStartedPlaying)
            {
               


               

                    // Fetched on every Draw and handed to the block, so the block always shows the
                    // current video frame. Before the block spawns, the frame is fetched but not
                    // used.
                    Texture2D frame = _videoPlayer.GetTexture();
                    if (_plainBlockQuanoza != null)
                    {
                        _plainBlockQuanoza.SetTexture(frame);
                    }

                    _videoLoadTimer -= delta;


                    if (_videoLoadTimer < 0)
                    {
                        _fadeInTimer -= delta;
                    }

                    Color color = Color.White;
                
                    if (this.ScreenState == ScreenState.Active || this.ScreenState == ScreenState.TransitionOn)
                    { 
                        if (_fadeInTimer > 0)
                        {

                            color.A = (byte)MathHelper.Lerp(0, 255, 1f - (_fadeInTimer / _fadeInTotalTime));
                        }
                    }
                    else if (this.ScreenState == ScreenState.TransitionOff)
                    {
                        color.A = TransitionAlpha;
                    }

         
            }


            Color groundColor = Color.White;
            // The ground picture fades in and out with the screen transition through
            // TransitionAlpha.
            groundColor.A = this.TransitionAlpha;
            ScreenManager.SpriteBatch.Draw(_screenManager.groundTexture, new Vector2(110, 659), groundColor);
            
            spriteBatch.End();

            // Makes the screen fade when exiting
            base.Draw(gameTime);
        }

        #endregion   





    }
}
