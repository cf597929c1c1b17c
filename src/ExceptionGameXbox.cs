/*
 * Replaces the normal game after a crash by showing one error message box and then either exiting
 * or printing the stored exception on a black screen. Update requests the box until the request
 * succeeds, and the box's callback later sets displayException, which Draw reads each frame. Draw
 * relies on the batch and font created in LoadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace PhysicsDemolition
{
    public class ExceptionGameXbox : Game
    {
        const string errorTitle = "Unexpected Gerbil Error";
        string errorMessage = "Gerbil Physics has had an unexpected problem with some of the gerbils, and sadly has had to shut down.  Please tell us what happened by emailing us at: devteam@studio.example";
        private readonly Exception exception;
        /// <summary>
        /// Set only after BeginShowMessageBox returns, so a failed request is retried on the next
        /// Update.
        /// </summary>
        private bool shownMessage = false;
        private bool displayException = false;
        SpriteBatch batch;
        SpriteFont font;

        static readonly string[] errorButtons = { "Exit to Dashboard", "View Error Details" };

        public ExceptionGameXbox(Exception e)
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            exception = e;
            Content.RootDirectory = @"Content";
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>(@"Fonts\diagnosticFont");
        }

        protected override void Update(GameTime gameTime)
        {
            if (!shownMessage)
            {
                try
                {
                    // Waits while the guide is already on screen instead of asking for a second
                    // box over it.
                    if (!Guide.IsVisible)
                    {
                        Guide.BeginShowMessageBox(0, errorTitle, errorMessage, errorButtons, 0, MessageBoxIcon.Error, result =>
                        {
                            // A null choice (box cancelled) and index 0 both lead to Exit; only
                            // index 1, "View Error Details", switches to the details screen.
                            int? choice = Guide.EndShowMessageBox(result);
                            if (choice.HasValue && choice.Value == 1)
                            {
                                displayException = true;
                            }
                            else
                            {
                                Exit();
                            }
                        }, null);
                        // Any exception from the request lands in the empty catch before this
                        // line, leaving the flag false.
                        shownMessage = true;
                    }
                }
                catch
                {
                }
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            if (displayException)
            {
                string screenString = "Error Details Follow.  Press Dashboard Button to Exit\n-------------------------------------------------------\n" + exception.ToString();
                // Starts at the top-left of the title-safe area so the text is not lost to TV
                // overscan.
                Vector2 position = new Vector2(GraphicsDevice.Viewport.TitleSafeArea.X, GraphicsDevice.Viewport.TitleSafeArea.Y);
                batch.Begin();
                // Draws the text at twice the font's size.
                batch.DrawString(font, screenString, position, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 1.0f);
                batch.End();
            }
            base.Draw(gameTime);
        }
    }
}
