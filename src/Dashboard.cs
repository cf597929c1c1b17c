/*
 * Holds the game's fixed tuning values in static members that other code reads directly: cursor
 * and culling bounds, the sky area, menu and level-panel positions, HUD boxes, button bindings,
 * and the physics, bomb, scoring, audio and blink timings. Most are const or readonly, but the HUD
 * colours, HUD positions and rectangles, and autoRepeatButtonTime are writable statics. The HUD
 * rectangles are built once from the private sizes declared just above them.
 * DelayBetweenExpressionSets is the only member that is computed on each read.
 */
using System;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace PhysicsDemolition
{
    /// <summary>
    /// Constant values not specific to just level data or input settings
    /// </summary>
    public class Dashboard
    {
        //
        // Fast access bits of gamestate data
        public static readonly Vector2 CursorTopLeftClamp     = new Vector2(128.0f, 70.0f);

        /// <summary>
        /// Together with CursorTopLeftClamp this bounds a box 1000 wide (128 to 1128) and 550 high
        /// (70 to 620).
        /// </summary>
        public static readonly Vector2 CursorBottomRightClamp = new Vector2(1128.0f, 620.0f);

        //
        // assets

        public const float GerbilArtWidth = 128f;

        public static readonly Color ThresholdLineColor = Color.Red;

        public static readonly Color SkyColor = new Color((byte)149, (byte)165, (byte)255, (byte)255);

        /// <summary>
        /// Spans x from -405 to 1720 (-405 + 2125) and y from 0 to 700, so it starts at the same
        /// left edge as CullMin.
        /// </summary>
        public static readonly Rectangle SkyRectangle = new Rectangle(-405, 0, 2125, 700);


        //
        // cull limits on objects

        public static readonly Vector2 CullMin = new Vector2(-405, -1300);

        /// <summary>
        /// With CullMin this bounds x from -405 to 1700 and y from -1300 to 1100; the -1300 top
        /// edge is the same value as ThresholdYCoordinateUpperLimit.
        /// </summary>
        public static readonly Vector2 CullMax = new Vector2(1700, 1100);

        //
        // Menu appearance

        public static readonly Color MenuTitleColor = Color.LightBlue;

        public static readonly Color MenuEntrySelected = Color.White;

        public static readonly Color MenuEntryNotSelected = Color.LightBlue;

        public static readonly Vector2 menuItemTopLeft = new Vector2(640.0f, 280.0f);

        public static readonly Vector2 menuItemTopLeft_OptionsMenuScreen = new Vector2(640.0f, 300.0f);

        public static readonly Vector2 menuItemTopLeft_CreditsMenuScreen = new Vector2(640.0f, 640.0f);

        public static readonly Vector2 menuItemTopLeft_HowToPlayMenuScreen = new Vector2(640.0f, 640.0f);

        public static readonly Vector2 menuItemTopLeft_ControlsMenuScreen = new Vector2(600.0f, 630.0f);

        public static readonly Vector2 menuItemTopLeft_MainMenuScreen = new Vector2(640.0f, 310.0f);

        public static readonly Vector2 menuItemTopLeft_PressStartMenuScreen = new Vector2(640.0f, 400.0f);

        public static readonly Vector2 menuItemTopLeft_PauseMenuScreen = new Vector2(640.0f, 220.0f);

        public static readonly Vector2 menuItemTopLeft_LevelsMenuScreenLevels = new Vector2(160.0f, 330.0f);

        public static readonly Vector2 menuItemTopLeft_LevelsMenuScreen = new Vector2(635.0f, 640.0f);

        //
        // Levels menu populus

        public static readonly Rectangle levelsMenu_PanelRect = new Rectangle(730, 280, 420, 370);

        /// <summary>
        /// Sits 5 pixels up and left of levelsMenu_PanelRect at (730, 280).
        /// </summary>
        public static readonly Vector2 levelsMenu_PanelBorderTopLeft = new Vector2(725, 275);

        /// <summary>
        /// Byte channels with an alpha of 100 out of 255, so the panel is drawn partly see-through.
        /// </summary>
        public static readonly Color levelsMenu_PanelColor = new Color((byte)128, (byte)128, (byte)168, (byte)100);

        /// <summary>
        /// X is 730 + 420 / 2 = 940, the panel's horizontal middle. Static initializers run in
        /// textual order, so levelsMenu_PanelRect must stay declared above this field.
        /// </summary>
        public static readonly Vector2 levelsMenu_PanelThumbnailCentre = new Vector2(levelsMenu_PanelRect.X + levelsMenu_PanelRect.Width / 2, 540);

        //
        // trial mode
        public const int TrialModeMaxLevel = 10;

        /// <summary>
        /// Not readonly, so any code can change these colours at run time.
        /// </summary>
        public static Color hudForeground = new Color( 178, 178, 178, 255);

        public static Color hudBackground = new Color(120, 120, 120, 255);

        public static Color hudDropShadow = new Color(87, 87, 87, 50);

        /// <summary>
        /// The drop-shadow rectangles are the fore rectangles moved right and down by this many
        /// pixels.
        /// </summary>
        private static int hudShadowOffset = 5;
        public static int hudAllY = 64;
        private static int hudAllHeight = 22;

        public static int hudMoneyX = 630;
        private static int hudMoneyWidth = 205;
        public static int hudLivesX = 760;
        private static int hudLivesWidth = 100;
        public static int hudScoreX = 130;
        private static int hudScoreWidth = 110;

        private static int hudBorder = 2;
        private static int hudTextOffsetX = 5;
        private static int hudTextOffsetY = 5;

        /// <summary>
        /// Money box traced: back is (630-5-2, 64-2-2, 205+14, 22+14) = (623, 60, 219, 36); fore is
        /// (625, 62, 215, 32); drop is fore moved by 5 to (630, 67). The back box is hudBorder
        /// wider than the fore box on every side. These initializers read the private ints above,
        /// which must stay declared first, or they would still be zero when these run.
        /// </summary>
        public static Rectangle hudMoneyBackRect = new Rectangle(hudMoneyX - hudTextOffsetX - hudBorder, hudAllY - 2 - hudBorder, hudMoneyWidth + ((hudTextOffsetX + hudBorder) * 2), hudAllHeight + ((hudTextOffsetY + hudBorder) * 2));
        public static Rectangle hudMoneyForeRect = new Rectangle(hudMoneyX - hudTextOffsetX, hudAllY - 2, hudMoneyWidth + (hudTextOffsetX * 2), hudAllHeight + (hudTextOffsetY * 2));
        public static Rectangle hudMoneyDropRect = new Rectangle(hudMoneyX - hudTextOffsetX + hudShadowOffset, hudAllY - 2 + hudShadowOffset, hudMoneyWidth + (hudTextOffsetX * 2), hudAllHeight + (hudTextOffsetY * 2));

        /// <summary>
        /// Same layout as the money box: the fore box is at x 755 and 110 wide, and the back box at
        /// x 753 and 114 wide.
        /// </summary>
        public static Rectangle hudLivesBackRect = new Rectangle(hudLivesX - hudTextOffsetX - hudBorder, hudAllY - 2 - hudBorder, hudLivesWidth + ((hudTextOffsetX + hudBorder) * 2), hudAllHeight + ((hudTextOffsetY + hudBorder) * 2));
        public static Rectangle hudLivesForeRect = new Rectangle(hudLivesX - hudTextOffsetX, hudAllY - 2, hudLivesWidth + (hudTextOffsetX * 2), hudAllHeight + (hudTextOffsetY * 2));
        public static Rectangle hudLivesDropRect = new Rectangle(hudLivesX - hudTextOffsetX + hudShadowOffset, hudAllY - 2 + hudShadowOffset, hudLivesWidth + (hudTextOffsetX * 2), hudAllHeight + (hudTextOffsetY * 2));

        /// <summary>
        /// Same layout: the fore box is at x 125 and 120 wide, and the back box at x 123 and 124
        /// wide.
        /// </summary>
        public static Rectangle hudScoreBackRect = new Rectangle(hudScoreX - hudTextOffsetX - hudBorder, hudAllY - 2 - hudBorder, hudScoreWidth + ((hudTextOffsetX + hudBorder) * 2), hudAllHeight + ((hudTextOffsetY + hudBorder) * 2));
        public static Rectangle hudScoreForeRect = new Rectangle(hudScoreX - hudTextOffsetX, hudAllY - 2, hudScoreWidth + (hudTextOffsetX * 2), hudAllHeight + (hudTextOffsetY * 2));
        public static Rectangle hudScoreDropRect = new Rectangle(hudScoreX - hudTextOffsetX + hudShadowOffset, hudAllY - 2 + hudShadowOffset, hudScoreWidth + (hudTextOffsetX * 2), hudAllHeight + (hudTextOffsetY * 2));


        /// <summary>
        /// Integer channels with an alpha of 145.
        /// </summary>
        public static readonly Color GleedDefaultPrimitiveColor = new Color(192, 0, 192, 145);
        public static readonly Color GameDefaultPrimitiveColor = Color.Wheat;
        public static readonly Color GameDefaultPrimitiveBorderColor = Color.DarkGray;


        public static readonly Color PopupTextColor = Color.Wheat;
        public static readonly Color ColorSkyBlue = Color.Pink;


        //
        //
        // ***** button assignments  *****
        //
        //

        public const Buttons ButtonForBomb = Buttons.A;
        public const Buttons ButtonForRope = Buttons.B;
        public const Buttons ButtonForDisintegrate = Buttons.X;

        // for debug use during development
        public const Buttons ButtonForDebugPhysics = Buttons.DPadLeft;
        /// <summary>
        /// The debug toggles sit on the D-pad, apart from the gameplay face buttons.
        /// </summary>
        public const Buttons ButtonForDebugAudio = Buttons.DPadRight;
        public const Buttons ButtonForDebugAnimation = Buttons.DPadUp;

        /// <summary>
        /// Next-level and restart are both Buttons.Y, so one press matches either constant.
        /// </summary>
        public const Buttons ButtonForNextLevel = Buttons.Y;
        public const Buttons ButtonForRestart = Buttons.Y;

        //
        // ***** mouse-specific features ******
        //
        public static float autoRepeatButtonTime = 5f;

        public const float MouseSensitivityPowerFactor = 3f;

        public const float MouseSensitivitySpeed = 4.5f;

        public const bool DefaultToUsingMouse = false;

        //
        // level select grid appearance
        //
        public const int levelColumnCount = 8;

        public const int levelColumnSpacing = 74;

        public const int levelColumnVerticalSpacing = 48;


        //
        //
        // ***** game content themes *****
        //
        public const string GerbilBackgroundTextureName_Rectangle = "Gerbil_Background_Norm";
        /// <summary>
        /// Each name is used as a content asset name, so it must match an asset in the content
        /// project.
        /// </summary>
        public const string GerbilBackgroundTextureName_Circle    = "Gerbil_Background_Circle";
        public const string GerbilBackgroundTextureName_Pyramid   = "Gerbil_Background_Pyramid";
        //
        //
        // ***** variables to control the brief gerbil trails *****
        //
        public const float GerbilTrailDelayBetweenEmitters = 0.2f;
        /// <summary>
        /// At 0.2 seconds between emitters, one second of trail allows five emitter delays.
        /// </summary>
        public const float GerbilTrailTotalDuration = 1f;
        //
        // ***** strings associated with content packs *****
        //
        public const string NormalMapImageNameExtension = "_Map";

        /// <summary>
        /// SAT is Farseer's separating-axis-theorem collider.
        /// </summary>
        public const FarseerGames.FarseerPhysics.NarrowPhaseCollider FarseerNarrowPhaseColliderDefault = FarseerGames.FarseerPhysics.NarrowPhaseCollider.SAT;

        //
        // ***** FarseerPhysics *****
        //
        public const int Gravity = 145;
        /// <summary>
        /// Gravity is an integer, while the other physics tuning values are floats.
        /// </summary>
        public const float GroundFriction = 0.6f;
        //
        // ***** BOMB *****
        //
        public const float BombRadius = 100.0f;
        public const float BombDelay = 7f;
        /// <summary>
        /// Much longer than BombDelay's 7 seconds.
        /// </summary>
        public const float BombDelayForMainMenu = 16f;
        public const float ExplosionForce = 33000.0f;
        public const float BombFuse = 3f;
        public const float BombIntroTime = 0.3f;
        public const float BombAdjustmentFactor_ThresholdForStrongHit = 0.7f;
        public const float BombFlashTimeTotal = 0.55f;
        /// <summary>
        /// The flash brightness goes from 1.22 down to 0.98 over BombFlashTimeTotal, 0.55 seconds.
        /// </summary>
        public const float BombFlashBrightnessStart = 1.22f;
        public const float BombFlashBrightnessEnd = 0.98f;
        //
        // ***** level critical variables *****
        //
        public const string TagNameForFailureBlocks = "Fail";
        public const float TopperDelay = 3f;
        /// <summary>
        /// Pins break at a lower value (0.3) than chains (0.6).
        /// </summary>
        public const float JointBreakpointForPins = 0.3f;
        public const float JointBreakpointForChains = 0.6f;
        public const int ThresholdLineThickness = 4;


        //
        // ***** ENDGAME/SUCCESS/FAILURE *****
        //
        public const float WeaponUsageTimeForWipeout = 1300;
        /// <summary>
        /// The wipeout value of 1300 is far larger than the single-item value of 1.
        /// </summary>
        public const float WeaponUsageTimeForSingleItem = 1;
        public const float ThresholdSpeedOfStillness = 27f;
        public const float ThresholdTimer_Success = 1f;
        public const float ThresholdTimer_Failure = 5f;
        /// <summary>
        /// Matches CullMin.Y.
        /// </summary>
        public const int ThresholdYCoordinateUpperLimit = -1300;
        public const int WipeoutBonusScore = 1000;
        //
        // ***** Combos *****
        //

        public const int ComboCountForExtraEffects = 8;


        //
        // seconds between audio queue polling
        //
        public const float DelayBetweenAudioPolls = 3.5f;

        /// <summary>
        /// Adds RandomHelper.NextFloat(-0.1f, 0.2f) to durationOfBlink (0.15), so each read can
        /// return a different delay. Keep one read in a local if the same value is needed twice.
        /// Since durationOfBlink is a const, it being declared further down does not matter.
        /// </summary>
        public static float DelayBetweenExpressionSets {
            get { return durationOfBlink + RandomHelper.NextFloat(-0.1f, 0.2f); }
        }


        public const float RagdollScale = 1f;

        //
        // Version
        //


        public const string Version = "2.0";

        /// <summary>
        /// Caps on how many texts, sounds and particles may run at the same time.
        /// </summary>
        public const int maximumConcurrentTexts = 32;

        public const int maximumConcurrentSounds = 32;

        public const int maximumConcurrentParticles = 64;

        /// <summary>
        /// Collision sounds and rope-stretch sounds have separate minimum gaps: 0.5 and 3 seconds.
        /// </summary>
        public const float physicsAudioDelayBetweenCollisions = 0.5f;

        public const float audioDelayBetweenRopeStretch = 3f;

        //
        // Painfully frequent Help Messages
        //
        public const float delayBetweenHurryMessages = 35f;

        //
        // Gerbil blinks
        //
        public const float delayBetweenBlinkChecks = 2f;

        /// <summary>
        /// A blink check runs every 2 seconds with a 0.1 chance of a blink, and a blink lasts 0.15
        /// seconds.
        /// </summary>
        public const float probabilityOfBlink = 0.1f;

        public const float durationOfBlink = 0.15f;

        /// <summary>
        /// Because this is a const, code that branches on it is settled when compiled.
        /// </summary>
        public const bool debugOverlayActive = false;

    }

}
