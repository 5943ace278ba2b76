/*
 * Lets up to four controllers join four player slots, shows the selected slot's avatar beside it,
 * and asks for a confirmation before storing the player list. OnResume rebuilds the slot items off
 * screen and resets every avatar. Update slides the items into place, then turns input into slot
 * changes, avatar reloads, joins, leaves and the confirmation steps. The field selected is shared
 * by Update, Draw and ShowUI, and Draw shows only that slot's avatar. LoadContent must run before
 * OnResume, and OnResume before Update or Draw, because the buttons and items they use are created
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Lutas.GUI;
using Lutas;

namespace PenaltyShootout.Menu
{
    public class SelectAvatar : Screen
    {
        /// <summary>
        /// True only after the confirmation has been accepted and the list stored under "Players";
        /// OnResume and OnLeave clear it again.
        /// </summary>
        public bool Finished { get; private set; }

        SpriteFont font;

        Game game;

        Texture2D texBG, controlLeft, controlRight, texTitle,
            texItem, texInformation, texItemSelected, texItemLink;

        Texture2D texControllerArrows, texControllerArrowsRotated,
            texBall, texAvatarBG, texReset, texRandom, texContinue, texBack;

        /// <summary>
        /// One icon per controller, indexed by a slot's ControllerID, so Draw reads it only for IDs
        /// 0 to 3 and skips slots holding -1.
        /// </summary>
        private Texture2D[] controllerImage = new Texture2D[4];

        PulseButton buttonContinue, buttonBack;

        Texture2D texConfirmBox, texConfirmBg;

        Pulse pulseArrow;

        private readonly Vector2 ButtonContinueOffset = new Vector2(1105, 625);
        private readonly Vector2 ButtonBackOffset = new Vector2(215, 625);

        /// <summary>
        /// Slot rows start at PanelTop and each one sits 102 pixels lower, so the fourth row is at
        /// 160 + 3 * 102 = 466; the information panel slides to InformationLeft.
        /// </summary>
        private const float PanelTop = 160, ItemLeft = 230, PanelHeight = 408;
        private const float InformationLeft = 710;

        ScoreText scoreText;

        Color textColour = Color.Black;
        bool textColourDirection = false;
        float textColourAlpha = 255;
        float ballRotation = 0;

        /// <summary>
        /// A screen position that eases toward Destination: each Update closes 4 * elapsedSeconds
        /// of the remaining gap, so it slows as it nears and never lands exactly. At 60 frames a
        /// second, a gap of 4230 pixels shrinks by about 6.7% to roughly 3948 after one frame. A
        /// frame longer than 0.25 seconds makes the step larger than the gap and carries the
        /// position past the destination.
        /// </summary>
        class Item
        {
            public Item(Vector2 pos, Vector2 dest)
            {
                this.Position = pos;
                this.Destination = dest;
            }

            public Vector2 Destination;
            public Vector2 Position;

            public void Update(float elapsedSeconds)
            {
                Position.X += (Destination.X - Position.X) * 4 * elapsedSeconds;
                Position.Y += (Destination.Y - Position.Y) * 4 * elapsedSeconds;
            }
        }

        /// <summary>
        /// One start prompt per slot. Update pins each prompt to its slot's item, and SelectPlayer
        /// leaves only the selected slot's prompt visible, and only while that slot is empty.
        /// </summary>
        PulseButton[] infoButtonStart;
        /// <summary>
        /// Rebuilt by every OnResume, so the slots slide in again each time the screen is resumed.
        /// </summary>
        Item[] items = new Item[4];

        private readonly Vector2 ButtonStartOffset = new Vector2(235, 55);
        private readonly Vector2 ButtonCancelOffset = new Vector2(400, 70);

        /// <summary>
        /// Where each avatar is moved in the orthographic avatar camera's space so that it appears
        /// beside the slot list.
        /// </summary>
        Vector3 avatarPos = new Vector3(1.551325f, -0.6487662f, -5.000000f);

        /// <summary>
        /// Created once in LoadContent at X 4000 and never reset by OnResume, so the panel slides
        /// in only after the content is loaded.
        /// </summary>
        Item infoPanel;

        PulseButton buttonDefaultAvatar, buttonRandomAvatar, buttonCancel;
        PulseButton buttonPlayGame, buttonCancelPlayGame;
        Camera avatarCamera;

        /// <summary>
        /// Shared with the caller and indexed 0 to 3 throughout, so it must hold at least four
        /// players; a ControllerID of -1 marks a slot nobody has joined.
        /// </summary>
        List<Player> players;

        /// <summary>
        /// Index 0 to 3 of the slot being edited. It survives OnLeave and OnResume, so returning to
        /// the screen keeps the last slot.
        /// </summary>
        int selected = 0;

        /// <summary>
        /// While true, Up, Down, Left and Right are ignored, a further Select finishes the screen,
        /// and Cancel returns to slot editing.
        /// </summary>
        bool showConfirmationScreen = false;

        /// <summary>
        /// False as soon as any slot is joined, which leaves Cancel to Update to clear slots one at
        /// a time; only when all four are empty does the screen accept the default back button.
        /// </summary>
        public override bool AcceptDefaultBackButton
        {
            get
            {
                for (int i = 0; i < 4; i++)
                    if (players[i].Enabled) return false;
                return true;
            }
        }

        Ball ball;

        /// <summary>
        /// Only stores the shared references; nothing is usable until LoadContent has run.
        /// </summary>
        public SelectAvatar(Game game, Ball ball, List<Player> players)
            : base("SelectAvatar")
        {
            this.game = game;
            this.ball = ball;
            this.players = players;
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            font = content.Load<SpriteFont>("Title");
            texBG = content.Load<Texture2D>(@"menu\bg");
            texTitle = content.Load<Texture2D>(@"menu\text\chooseplayers");
            texItem = content.Load<Texture2D>(@"menu\itemselection");
            controlLeft = content.Load<Texture2D>(@"menu\controlLeft");
            controlRight = content.Load<Texture2D>(@"menu\controlRight");
            texItemSelected = content.Load<Texture2D>(@"menu\itemselected");
            texInformation = content.Load<Texture2D>(@"menu\iteminformation");
            texItemLink = content.Load<Texture2D>(@"menu\itemlink");
            texAvatarBG = content.Load<Texture2D>(@"menu\avatarbox");
            texReset = content.Load<Texture2D>(@"menu\text\reset");
            texRandom = content.Load<Texture2D>(@"menu\text\random");
            texBack = content.Load<Texture2D>(@"menu\text\back");
            texContinue = content.Load<Texture2D>(@"menu\text\continue");

            controllerImage[0] = content.Load<Texture2D>(@"Menu\SelectTeam\ControllerIcon1");
            controllerImage[1] = content.Load<Texture2D>(@"Menu\SelectTeam\ControllerIcon2");
            controllerImage[2] = content.Load<Texture2D>(@"Menu\SelectTeam\ControllerIcon3");
            controllerImage[3] = content.Load<Texture2D>(@"Menu\SelectTeam\ControllerIcon4");

            texControllerArrows = content.Load<Texture2D>(@"Menu\SelectTeam\ControllerIconArrows");
            texControllerArrowsRotated = content.Load<Texture2D>(@"Menu\SelectTeam\TierIconArrowsRotated");
            texBall = content.Load<Texture2D>(@"Menu\BallSmall");
            texConfirmBox = content.Load<Texture2D>(@"Menu\ConfirmBox");

            // A 4 by 4 texture filled with opaque white, which Draw tints to 80% black and
            // stretches over the whole screen behind the confirmation box.
            texConfirmBg = new Texture2D(Manager.Game.GraphicsDevice, 4, 4);
            uint[] data = new uint[4 * 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    data[i * 4 + j] = Color.White.PackedValue;
            texConfirmBg.SetData<uint>(data);

            buttonContinue = AddPulseButton(PulseButton.Button.Continue, ButtonContinueOffset);
            buttonBack = AddPulseButton(PulseButton.Button.Cancel, ButtonBackOffset);

            // The four start prompts all begin at the same offset; Update moves each one onto its
            // own slot every frame.
            infoButtonStart = new PulseButton[4];
            for (int i = 0; i != 4; i++)
                infoButtonStart[i] = AddPulseButton(PulseButton.Button.Continue, ButtonStartOffset);

            infoPanel = new Item(new Vector2(4000, PanelTop), new Vector2(InformationLeft, PanelTop));

            // These positions hold only until the first Update, which places both buttons relative
            // to the sliding panel.
            buttonDefaultAvatar = AddPulseButton(PulseButton.Button.Reset, infoPanel.Position + new Vector2(60, 550));
            buttonRandomAvatar = AddPulseButton(PulseButton.Button.Random, infoPanel.Position + new Vector2(300, 550));
            buttonCancel = AddPulseButton(PulseButton.Button.Cancel, ButtonCancelOffset);

            // The play and cancel buttons of the confirmation box stay hidden until a Select on a
            // joined slot opens it.
            buttonPlayGame = AddPulseButton(PulseButton.Button.Continue, new Vector2(590, 350));
            buttonCancelPlayGame = AddPulseButton(PulseButton.Button.Cancel, new Vector2(590, 420));

            buttonPlayGame.Visible = false;
            buttonCancelPlayGame.Visible = false;

            // Draw divides this pulse's value by 1.5 to scale the selection arrow, so values of
            // 1.0 and 1.1 draw it at about 0.67 and 0.73 of its size.
            pulseArrow = new Pulse(1);
            pulseArrow.AddAction(Pulse.ActionType.Goto, 200, 1.0f);
            pulseArrow.AddAction(Pulse.ActionType.Goto, 200, 1.1f);
            pulseArrow.AddAction(Pulse.ActionType.Loop, 1, 1.00f);

            // An orthographic camera the size of the viewport with an identity view, shared by all
            // four avatars; OnResume adds it to the game components and OnLeave removes it.
            avatarCamera = new Camera(game);
            avatarCamera.Projection = Matrix.CreateOrthographic(game.GraphicsDevice.Viewport.Width,
                game.GraphicsDevice.Viewport.Height,
                0.1f, 500f);

            avatarCamera.View = Matrix.Identity;

            scoreText = new ScoreText(game, false);
            scoreText.LoadAllContent();

            base.LoadContent(content);
        }

        /// <summary>
        /// Slot i starts at X = -4000 * i on its own row and heads for ItemLeft, so slot 0 starts
        /// at 0 and slot 3 starts at -12000. Every item closes the same fraction of its gap each
        /// frame, so the farther slots take longer to settle and the list fans in.
        /// </summary>
        public override void OnResume()
        {
            game.Components.Add(avatarCamera);

            for (int i = 0; i != 4; i++)
            {
                items[i] = new Item(new Vector2(i * -4000, PanelTop + i * 102), new Vector2(ItemLeft, PanelTop + i * 102));

                // Each avatar is hidden, set waving and turned half a turn about the Y axis at
                // avatarPos; ShowUI later reveals only the selected one.
                players[i].Avatar.Camera = avatarCamera;
                players[i].Avatar.Visible = false;

                players[i].Avatar.SetPresetAnimation(AvatarAnimationPreset.Wave);
                players[i].Avatar.MoveAvatar(
                    avatarPos, Matrix.CreateRotationY(MathHelper.Pi));
            }

            // Selecting every slot from 3 down to 0 runs ShowUI on each one, which hides every
            // avatar and start prompt left over from before. The last call then restores the saved
            // slot, so only that slot shows its avatar or prompt.
            int sel = selected;
            SelectPlayer(3, false);
            SelectPlayer(2, false);
            SelectPlayer(1, false);
            SelectPlayer(0, false);
            SelectPlayer(sel, false);

            showConfirmationScreen = false;
            buttonPlayGame.Visible = false;
            buttonCancelPlayGame.Visible = false;

            Finished = false;

            base.OnResume();
        }

        public override void OnLeave()
        {
            // Matches the Add in OnResume, so the camera is not left among the game's components
            // while the screen is away.
            game.Components.Remove(avatarCamera);

            Finished = false;

            base.OnLeave();
        }

        /// <summary>
        /// Steps to the next controller index, wrapping from 3 to 0 and skipping any controller
        /// whose input is unavailable. From 3 with only controller 1 available, it tries 0 and then
        /// returns 1. If none of the four is available, the loop does not end.
        /// </summary>
        int NextController(int current)
        {
            do
            {
                current++;
                if (current > 3) current = 0;
            } while (!InputManager.Input.IsInputAvailable(current));

            return current;
        }

        /// <summary>
        /// Mirror of NextController, stepping down and wrapping from 0 to 3.
        /// </summary>
        int PrevController(int current)
        {
            do
            {
                current--;
                if (current < 0) current = 3;
            } while (!InputManager.Input.IsInputAvailable(current));

            return current;
        }

        /// <summary>
        /// Shows or hides the reset and random buttons and the slot's avatar together, always hides
        /// the cancel button, and gives the slot's start prompt the opposite visibility.
        /// </summary>
        void ShowUI(int player, bool show)
        {
            buttonDefaultAvatar.Visible = show;
            buttonRandomAvatar.Visible = show;
            buttonCancel.Visible = false;

            players[player].Avatar.Visible = show;


            infoButtonStart[player].Visible = !show;
        }

        /// <summary>
        /// An index outside 0 to 3 returns before any sound, so Up on the first slot or Down on the
        /// last does nothing rather than wrapping. The old slot's UI is hidden and its prompt
        /// forced off before the new slot is shown, with its avatar shown only if the slot has been
        /// joined.
        /// </summary>
        void SelectPlayer(int newSelection, bool sound)
        {
            if (newSelection < 0 || newSelection >= 4) return;

            if (sound) SoundManager.instance.PlaySound("MenuSwoosh");

            ShowUI(selected, false);
            infoButtonStart[selected].Visible = false;
            selected = newSelection;
            ShowUI(selected, players[selected].Enabled);
        }

        public override void Update(GameTime gameTime)
        {

            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Items move before the start prompts are pinned to them, so the prompts track this
            // frame's positions. The panel buttons below are placed from the panel before it
            // moves, so they trail it by one frame.
            for (int i = 0; i != 4; i++)
            {
                items[i].Update(seconds);
                infoButtonStart[i].Position =
                    items[i].Position + ButtonStartOffset;
            }

            buttonDefaultAvatar.Position = infoPanel.Position + new Vector2(50, 370);
            buttonRandomAvatar.Position = infoPanel.Position + new Vector2(210, 370);
            buttonCancel.Position = infoPanel.Position + new Vector2(310, 300);

            infoPanel.Update(seconds);

            if (!showConfirmationScreen)
            {
                if (DefaultInput.ButtonPressed(Lutas.SimpleInput.KeyAction.Down))
                    SelectPlayer(selected + 1, true);

                if (DefaultInput.ButtonPressed(Lutas.SimpleInput.KeyAction.Up))
                    SelectPlayer(selected - 1, true);

                // Right and Left reload the selected avatar, passing -1 or the slot's controller
                // ID, and act only on a joined slot outside the confirmation.
                if (DefaultInput.ButtonPressed(Lutas.SimpleInput.KeyAction.Right)
                    && players[selected].Enabled)
                {
                    players[selected].Avatar.ReloadAvatar(-1);
                    SoundManager.instance.PlaySound("MenuSwoosh");
                }

                if (DefaultInput.ButtonPressed(Lutas.SimpleInput.KeyAction.Left)
                    && players[selected].Enabled)
                {
                    players[selected].Avatar.ReloadAvatar(players[selected].ControllerID);
                    SoundManager.instance.PlaySound("MenuSwoosh");
                }
            }

            // Select and Cancel are read from each of the four controllers separately, so any of
            // them acts on the selected slot, and Select from controller i joins that slot to
            // controller i.
            for (int i = 0; i < 4; i++)
            {
                if (Game1.Input[i].ButtonPressed(Lutas.SimpleInput.KeyAction.Select))
                {
                    // Select takes three steps: on an empty slot it joins the pressing controller,
                    // on a joined slot it opens the confirmation, and inside the confirmation it
                    // stores the list and sets Finished. Because the loop handles controllers in
                    // order, two pads pressing Select on a joined slot in the same frame open and
                    // accept the confirmation at once.
                    if (!players[selected].Enabled)
                    {
                        players[selected].Enabled = true;
                        players[selected].ControllerID = i;
                        players[selected].Input = Game1.Input[i];
                        players[selected].Avatar.Enabled = true;
                        players[selected].Avatar.ReloadAvatar(players[selected].ControllerID);
                        SelectPlayer(selected, true);
                    }
                    else if (!showConfirmationScreen)
                    {
                        showConfirmationScreen = true;
                        buttonContinue.Enabled = false;
                        buttonBack.Enabled = false;
                        buttonPlayGame.Visible = true;
                        buttonCancelPlayGame.Visible = true;
                        buttonDefaultAvatar.Visible = false;
                        buttonRandomAvatar.Visible = false;
                        buttonCancel.Visible = false;
                    }
                    else
                    {
                        SoundManager.instance.PlaySound("MenuConfirm");
                        // The list is stored under "Players" before Finished is set, so it can
                        // already be read once Finished is seen.
                        Manager.AddData<List<Player>>("Players", players);
                        Finished = true;
                    }
                }

                if (Game1.Input[i].ButtonPressed(Lutas.SimpleInput.KeyAction.Cancel))
                {
                    // Leaving the confirmation re-enables the continue and back buttons and shows
                    // the selected slot's UI again. That slot is joined, because the confirmation
                    // opens only from a joined slot and Up and Down are blocked while it shows.
                    if (showConfirmationScreen)
                    {
                        buttonPlayGame.Visible = false;
                        buttonCancelPlayGame.Visible = false;
                        buttonContinue.Enabled = true;
                        buttonBack.Enabled = true;
                        showConfirmationScreen = false;
                        ShowUI(selected, true);
                    }
                    else
                    {
                        // Outside the confirmation, Cancel on a joined slot frees it by resetting
                        // ControllerID to -1 and dropping its input.
                        if (players[selected].Enabled)
                        {
                            players[selected].Enabled = false;
                            players[selected].ControllerID = -1;
                            players[selected].Input = null;
                            players[selected].Avatar.Enabled = false;
                            SelectPlayer(selected, true);
                        }
                        else
                        {
                            // On an empty slot, Cancel jumps to the highest-numbered joined slot.
                            // If no slot is joined, it does nothing here, and
                            // AcceptDefaultBackButton then reports true.
                            for (int p = 3; p >= 0; p--)
                            {
                                if (players[p].Enabled)
                                {
                                    SelectPlayer(p, true);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The pulse is advanced in milliseconds, while the items above are advanced in
            // seconds.
            float elapsedMilliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            pulseArrow.Update(elapsedMilliseconds);

            // textColourAlpha eases up toward 255 at rate 4 and down toward 50 at rate 10 per
            // second, flipping direction once it is within one unit of 255 or within 0.01 of 50.
            if (textColourDirection)
            {
                textColourAlpha += (255 - textColourAlpha) * seconds * 4;
                if (textColourAlpha > 254)
                {
                    textColourAlpha = 255;
                    textColourDirection = !textColourDirection;
                }
            }
            else
            {
                textColourAlpha += (50 - textColourAlpha) * seconds * 10;
                if (textColourAlpha < 50.01)
                {
                    textColourAlpha = 50;
                    textColourDirection = !textColourDirection;
                }
            }


            // The alpha is then taken from the reset button's pulse scale: a scale of 1.5 gives (2
            // - 1.5) * 255 = 127.5, which is stored in textColour as the byte 127.
            textColourAlpha = (2f - buttonDefaultAvatar.Scale) * 255;
            textColour.A = (byte)textColourAlpha;

            ballRotation = MathHelper.WrapAngle(ballRotation + (0.001f * elapsedMilliseconds));


            base.Update(gameTime);
        }

        /// <summary>
        /// Expects the SpriteBatch to be begun on entry and leaves it begun. It draws the slot list
        /// and panel, ends the batch to draw the selected avatar in 3D, then begins a new batch for
        /// the confirmation overlay and the base screen's buttons.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            Rectangle rect = new Rectangle(200, 70, 920, 538);

            spriteBatch.Draw(texBG, rect, new Color(1f, 1f, 1f, 0.6f));

            spriteBatch.Draw(texTitle, new Vector2(380, rect.Top - 40), Color.White);

            Color disabledColour = new Color(0.1f, 0.1f, 0.1f, 1f);

            for (int i = 0; i != 4; i++)
            {
                // A ControllerID of -1 marks an empty slot, which is drawn darkened and without a
                // controller icon.
                if (players[i].ControllerID != -1)
                {
                    spriteBatch.Draw(texItem, items[i].Position, Color.White);

                    spriteBatch.Draw(controllerImage[players[i].ControllerID],
                                     items[i].Position + new Vector2(160, 15),
                                     Color.White);
                }
                else
                {
                    spriteBatch.Draw(texItem, items[i].Position, disabledColour);
                }

                // The player number, i + 1, is drawn near the slot's top-left corner.
                Rectangle playerNumberRect = new Rectangle((int)items[i].Position.X + 8, (int)items[i].Position.Y + 8, 300, 200);
                scoreText.Draw(spriteBatch, i + 1, playerNumberRect, ScoreText.Alignment.Left, Color.White);
            }

            spriteBatch.Draw(texItemSelected, items[selected].Position,
                Color.Black);

            spriteBatch.Draw(texInformation, infoPanel.Position,
                players[selected].Enabled ? Color.White : disabledColour);

            spriteBatch.Draw(texItemLink,
                items[selected].Position + new Vector2(424, 0),
                players[selected].Enabled ? Color.White : disabledColour);

            if (buttonDefaultAvatar.Visible)
            {
                spriteBatch.Draw(texAvatarBG, infoPanel.Position + new Vector2(50, 5), Color.White);
                spriteBatch.Draw(texReset, buttonDefaultAvatar.Position + new Vector2(25, -20), Color.White);
                spriteBatch.Draw(texRandom, buttonRandomAvatar.Position + new Vector2(25, -20), Color.White);
            }

            // Adding the origin (18, 100) to the position keeps the arrow in place while the pulse
            // scale grows and shrinks about that point.
            spriteBatch.Draw(texControllerArrowsRotated,
                items[selected].Position + new Vector2(218, -48) + new Vector2(18, 100),
                null, Color.White, 0, new Vector2(18, 100), pulseArrow.Value / 1.5f,
                SpriteEffects.None, 0);

            spriteBatch.Draw(controlLeft, new Vector2(rect.Left - 36, 580), Color.White);
            spriteBatch.Draw(texBack, new Vector2(352, 580), Color.White);

            spriteBatch.Draw(controlRight, new Vector2(rect.Right - controlRight.Width + 36 + 88, 580), Color.White);
            spriteBatch.Draw(texContinue, new Vector2(848, 580), Color.White);

            spriteBatch.End();

            // SpriteBatch leaves its own blend, depth and rasterizer states on the device, so they
            // are reset here for the 3D avatar, which needs depth testing.
            game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            players[selected].Avatar.DrawAvatar(Matrix.Identity);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            if (showConfirmationScreen)
            {
                // The white texture stretched over 1280 by 720 at 80% black darkens the whole
                // screen behind the box.
                spriteBatch.Draw(texConfirmBg,
                    new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, 0.8f));
                // Centres the box on (640, 360), the middle of a 1280 by 720 screen.
                Vector2 pos = new Vector2(640 - (texConfirmBox.Width / 2), 360 - (texConfirmBox.Height / 2));
                spriteBatch.Draw(texConfirmBox, pos, Color.White);
            }

            // The base screen's buttons are drawn last, so the play and cancel buttons appear
            // above the overlay.
            base.Draw(spriteBatch);
        }
    }
}
