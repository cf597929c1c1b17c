/*
 * Provides the shared menu behaviour: controller input moves a wrapping selection index and
 * dispatches select or cancel, Update refreshes every entry, and Draw lays the entries out in a
 * vertical column that slides in and out with the screen transition. The title is either drawn as
 * scaled text or, when the physics flag is set, built from letter blocks in a Farseer simulation
 * created in Initialize and populated in LoadContent. In that mode Update also runs two
 * countdowns, one dropping a single falling toy block and one spawning bombs repeatedly. Bombs and
 * actors are stepped, culled and drawn each frame, and bombs are removed through their timeout
 * event.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Index into _menuEntries; starts at 0 and is wrapped by HandleInput so it stays in range
        /// whenever the list is non-empty.
        /// </summary>
        protected int _selectedEntry;
        protected string _menuTitle;
        protected Vector2 _positionTopMenuItem;    

        #endregion

        #region Properties
        
        protected bool _runOnceIntro;
        protected bool _menuTitleUsesPhysics;
        /// <summary>
        /// This initial value is always overwritten by the constructor's firstBombDelay.
        /// </summary>
        private float _bombTimer = Dashboard.BombDelay;
        /// <summary>
        /// Seconds until the one toy block drops; set to float.MaxValue after it fires so it never
        /// fires again.
        /// </summary>
        private float _topperTimer = Dashboard.TopperDelay;
        protected bool _menuTitleHasGerbilAction;

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return _menuEntries; }
        }

        protected List<MenuEntry> _menuEntries = new List<MenuEntry>();
        protected AudioManager _audioManager;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle, bool menuTitleUsesPhysics) :  this(menuTitle, menuTitleUsesPhysics, true, Dashboard.BombDelay)
        {
            
        }

        public MenuScreen(string menuTitle, bool menuTitleUsesPhysics, bool menuTitleHasGerbilAction, float firstBombDelay)
        {
            _menuTitle = menuTitle;
            _menuTitleUsesPhysics = menuTitleUsesPhysics;
            _menuTitleHasGerbilAction = menuTitleHasGerbilAction;
            // Counted down only while the physics title is updating, so time spent paused or
            // covered does not bring the first bomb closer.
            _bombTimer = firstBombDelay;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            _positionTopMenuItem = Dashboard.menuItemTopLeft;
        }        

        public override void Initialize()
        {
            base.Initialize();
            _audioManager = (AudioManager)Game1.GameServices.GetService(typeof(AudioManager));

            if (_menuTitleUsesPhysics)
            {
                // Gravity points down the screen at 145 units per second squared.
                PhysicsSimulator = new FarseerGames.FarseerPhysics.PhysicsSimulator(new Vector2(0, Dashboard.Gravity));
                // NarrowPhaseCollider and MaxContactsToDetect are reached through the type name,
                // so they are static and apply to every simulator, not just this screen's.
                FarseerGames.FarseerPhysics.PhysicsSimulator.NarrowPhaseCollider = OptionsMenuScreen.FarseerNarrowPhaseCollider;
                PhysicsSimulator.BiasFactor = 0.05f;
                PhysicsSimulator.Iterations = 10;
                FarseerGames.FarseerPhysics.PhysicsSimulator.MaxContactsToDetect = 4;
                PhysicsSimulator.MaxContactsToResolve = 2;
                PhysicsSimulator.AllowedPenetration = 0.1f;
                PhysicsSimulator.FrictionType = FarseerGames.FarseerPhysics.FrictionType.Minimum;

                PhysicsSimulatorView = new PhysicsSimulatorView(PhysicsSimulator);
                PhysicsSimulatorView.PerformancePanelTopLeftOffset = new Vector2(180, -50);
                PhysicsSimulatorView.EnableEdgeView = true;
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            if (_menuTitleUsesPhysics)
            {
                if (_menuTitleHasGerbilAction)
                {
                    Block block;
                    block = new Block("LeftIron",
                        130, -200, 64, 64, BlockStyle.Circle, Material.Steel, 2, GetRandomGerbilColor(), Color.Orange,
                        false, false, BlockPersonality.Gerbil, null,
                        PhysicsSimulator, this, _screenManager,
                        FarseerGames.FarseerPhysics.CollisionCategory.Cat1);
                    block.Load(null, null);
                    // Links the body back to its actor so collision code working with bodies can
                    // reach the owning Block.
                    block.Body.ActorOwningThisBody = block;
                    _actors.Add(block);                    
                }

                // The ground spans 1040 by 16 centred at (630, 200), giving blocks and letters
                // something to land on; the ground texture is drawn separately in Draw.
                Ground ground = new Ground("Ground", 630, 200, 1040, 16, false, false, true, 1f, Color.White, Color.White, Color.White,
                        PhysicsSimulator, this, ScreenManager, FarseerGames.FarseerPhysics.CollisionCategory.Cat1);
                ground.Load(null, null);
                ground.Body.ActorOwningThisBody = ground;
                _actors.Add(ground);
                
            }
        }

        /// <summary>
        /// Unload graphics content for the screen.
        /// </summary>
        public override void UnloadContent()
        {
            Dispose();
            base.UnloadContent();
            // Detaches the handler from every bomb still alive so none can call back into this
            // screen after unload.
            foreach(Bomb bomb in _bombs)
            {
                bomb.OnTimeout -= OnBomb_Timeout;
            }
            _bombs.Clear();
        }


        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Move to the previous menu entry?
            PlayerIndex playerIndex;
            if (input.IsMenuUp(ControllingPlayer, out playerIndex))
            {
                ControllingPlayer = playerIndex;

                // Wraps at both ends: with three entries, moving up from 0 gives -1, which becomes
                // 2.
                _selectedEntry--;

                if (_selectedEntry < 0)
                {
                    _selectedEntry = _menuEntries.Count - 1;
                }

                _audioManager.PlaySound(SoundItemID.MenuMove, 1f, 0f, 0f);
            }

            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer, out playerIndex))
            {
                ControllingPlayer = playerIndex;
                
                _selectedEntry++;

                // Moving down from the last entry (index 2 of three) gives 3, which wraps to 0.
                if (_selectedEntry >= _menuEntries.Count)
                {
                    _selectedEntry = 0;
                }

                _audioManager.PlaySound(SoundItemID.MenuMove, 1f, 0f, 0f);
            }

            // Accept or cancel the menu?
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Whichever controller pressed the button becomes the controlling player, so entry
                // handlers receive that index.
                ControllingPlayer = playerIndex;
                OnSelectEntry(_selectedEntry, playerIndex);
                _audioManager.PlaySound(SoundItemID.MenuSelect, 1f, 0f, 0f);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {                
                ControllingPlayer = playerIndex;                                                
                _audioManager.PlaySound(SoundItemID.MenuCancel, 1f, 0f, 0f);
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex,PlayerIndex playerIndex)
        {
            // Dispatches to the entry at the current selection, so the list must hold at least one
            // entry before select input arrives.
            _menuEntries[_selectedEntry].OnSelectEntry(playerIndex);
        }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }


        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            // Adapts the event signature so a MenuEntry's Selected event can be wired directly to
            // OnCancel.
            OnCancel(e.PlayerIndex);
        }


        #endregion

        #region Update and Draw

        /// <summary>
        /// Allows the screen the chance to position the menu entries. By default
        /// all menu entries are lined up in a vertical list, but derived classes
        /// can customize the behavior for different effects.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < _menuEntries.Count; i++)
            {
                // Entries are shown unselected while another screen has focus, because IsActive is
                // false then.
                bool isSelected = IsActive && (i == _selectedEntry);

                _menuEntries[i].Update(this, isSelected, gameTime);
            }

            // The simulation and both timers advance only while this screen is visible, has focus
            // and the game is not paused.
            if (_menuTitleUsesPhysics && !coveredByOtherScreen &&
                !otherScreenHasFocus && !_screenManager.IsGamePaused)
            {
                float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

                this._bombTimer = _bombTimer - elapsedTime;
                this._topperTimer = _topperTimer - elapsedTime;

                // The title letters are built on the first such update rather than in LoadContent,
                // and _runOnceIntro keeps them from being built twice.
                if (!_runOnceIntro)
                {
                    CreateLetterBlocks(_menuTitle,
                           _screenManager.CurveWobble, 1f, FarseerGames.FarseerPhysics.CollisionCategory.Cat1);                    
                    _runOnceIntro = true;
                }

                if (_topperTimer < 0 && _menuTitleHasGerbilAction)
                {
                    BlockStyle randomStyle;

                    if (RandomHelper.NextBool())
                    {
                        randomStyle = BlockStyle.Circle;
                    }
                    else
                    {
                        randomStyle = BlockStyle.Rectangle;
                    }

                    Block block;
                    block = new Block("Toppers",
                        RandomHelper.NextInt(130, 1000), -300 - RandomHelper.NextInt(100, 200), 72, 72, randomStyle, Material.Wood,
                        2, GetRandomGerbilColor(), Color.Orange,
                        false, true, BlockPersonality.Gerbil, null,
                        PhysicsSimulator, this, _screenManager,
                        FarseerGames.FarseerPhysics.CollisionCategory.Cat1);
                    block.Load(null, null);
                    block.Body.ActorOwningThisBody = block;
                    _actors.Add(block);

                    _topperTimer = float.MaxValue;
                }

                if (_bombTimer < 0)
                {
                    Vector2 randomPosition = new Vector2(RandomHelper.NextFloat(200, 1000), RandomHelper.NextFloat(160, 165));
                    var bomb = new Bomb(randomPosition.ToString(), randomPosition, Dashboard.BombFuse, PhysicsSimulator, this, this.ScreenManager);
                    bomb.Load(_screenManager.bombTexture);
                    bomb.OnTimeout += OnBomb_Timeout;
                    _bombs.Add(bomb);
                    // Next bomb follows after 7 times a value from 2 to 3, that is between 14 and
                    // 21 seconds.
                    _bombTimer = Dashboard.BombDelay * RandomHelper.NextFloat(2, 3);
                }
                // If a bomb's timeout fires during its Update, OnBomb_Timeout removes it from
                // _bombs; walking backwards keeps the remaining indices valid.
                for (int i = _bombs.Count - 1; i >= 0; i--)
                {
                    _bombs[i].Update(gameTime);
                }
                foreach (Actor actor in _actors)
                {
                    actor.Update(elapsedTime);
                }
                // PostUpdate runs only after every actor has had Update, so it sees the whole
                // frame's changes.
                foreach (Actor actor in _actors)
                {
                    actor.PostUpdate(elapsedTime);
                }
                // Removal happens here, outside the foreach loops, because the collection cannot
                // change while it is being enumerated.
                _actors.Cull();
                _actors.RemoveInactive();
            }
        }
        
        void OnBomb_Timeout(Bomb sender, Vector2 position)
        {  
            sender.OnTimeout -= OnBomb_Timeout;
            _bombs.Remove(sender);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // make sure our entries are in the right place before we draw them
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.SpriteFonts.MenuSpriteFont;            
            
            Vector2 position = _positionTopMenuItem;
            // Squaring eases the slide: at TransitionPosition 0.5 the offset is 0.25, moving the
            // column 64 pixels left while transitioning on or 128 pixels right while transitioning
            // off.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            
            if (!_menuTitleUsesPhysics)
            {
                spriteBatch.Begin();
                // Draw the menu title
                Vector2 titlePosition = new Vector2(633, 90);
                // Half the measured size used as the origin centres the title on (633, 90) at any
                // scale.
                Vector2 titleOrigin = font.MeasureString(_menuTitle) / 2;
                Color titleColor = Dashboard.MenuTitleColor;
                titleColor.A = TransitionAlpha;
                float titleScale = 1.4f;

                // The title rises by up to 100 pixels as the screen transitions away.
                titlePosition.Y -= transitionOffset * 100;

                spriteBatch.DrawString(font, _menuTitle, titlePosition, titleColor, 0,
                                     titleOrigin, titleScale, SpriteEffects.None, 0);

                spriteBatch.End();
            }
            else
            {
                // Uses the camera matrix so actors, ground and bombs appear in world coordinates,
                // unlike the menu entries drawn later with an untransformed batch.
                this.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, this._camera.CameraMatrix);

                foreach (Actor actor in _actors)
                {
                    actor.Draw(elapsedTime, this.ScreenManager.SpriteBatch, null, TransitionAlpha);
                }

                Color groundColor = Color.White;
                groundColor.A = TransitionAlpha;
                this.ScreenManager.SpriteBatch.Draw(
                    _screenManager.groundTexture,
                    new Vector2(110, 188),
                    groundColor);

                for (int i = _bombs.Count - 1; i >= 0; i--)
                {
                    _bombs[i].Draw(elapsedTime, this.ScreenManager.SpriteBatch, ScreenManager.SpriteFonts.DetailsFont, TransitionAlpha);                    
                }

                // This batch is closed before base.Draw and the effects manager, which draw on
                // their own.
                this.ScreenManager.SpriteBatch.End();
                
                base.Draw(gameTime);

                _screenManager.EffectsManager.Draw(gameTime); 
                
            }            

            spriteBatch.Begin();
            
            // Draw each menu entry in turn.
            for (int i = 0; i < _menuEntries.Count; i++)
            {
                MenuEntry menuEntry = _menuEntries[i];

                // Only level-0 entries are drawn, and only they advance the column, so other
                // levels take up no space.
                if (menuEntry.Level == 0)
                {
                    bool isSelected = IsActive && (i == _selectedEntry);

                    menuEntry.Draw(this, position, isSelected, gameTime);

                    // Move to the next menu entry position.
                    position.Y += menuEntry.GetHeight(this);
                }
            }

            spriteBatch.End();

            
        }

        #endregion
    }
}
