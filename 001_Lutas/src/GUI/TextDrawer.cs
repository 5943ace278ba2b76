/*
 * Lays out and draws multi-line text with a SpriteFont inside a rectangle. ChopWords wraps text by
 * putting '\n' wherever the next word would reach the rectangle's width. DrawText,
 * DrawShadowedText and DrawScaledText split the text on '\n' and place each line in two passes
 * over a TextToDraw array: the horizontal pass fills each entry with x and a top-aligned y, and
 * the vertical pass overwrites y for Center or Bottom. Each line is then drawn with
 * SpriteBatch.DrawString, so the caller must already have begun the batch.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lutas
{
    namespace GUI
    {
        public class TextDrawer
        {
            /// <summary>
            /// Splits only on '\n', so a '\r' from "\r\n" endings stays at the end of each line,
            /// and a trailing '\n' yields a final empty line that still takes a line of spacing.
            /// </summary>
            public static string[] TextToLines(string text)
            {
                return text.Split('\n');
            }

            /// <summary>
            /// Each single space is a separator, so two spaces in a row give an empty word between
            /// them.
            /// </summary>
            public static string[] TextToWords(string text)
            {
                return text.Split(' ');
            }

            /// <summary>
            /// Greedy wrap: each word is tried on the current line, and when the line plus that
            /// word measures at least rect.Width, the line is flushed with its trailing space
            /// trimmed and the word opens a new line. Example with width 100, 40-pixel words and a
            /// 10-pixel space: "aa bb cc" gives "aa bb" (90) and then "cc", as "aa bb\ncc". Words
            /// are never split, so an over-wide word sits on a line of its own, and rect.Height
            /// plays no part.
            /// </summary>
            public static string ChopWords(SpriteFont font, Rectangle rect, string text)
            {
                string[] words = TextDrawer.TextToWords(text);

                string finishedString = "";
                string line = "";

                float spaceWidth = font.MeasureString(" ").X;

                for (int i = 0; i < words.Length; i++)
                {
                    // line already ends in the space after the previous word, so this measures the
                    // line exactly as it would be drawn with the word added.
                    float lineWidth = font.MeasureString(line + words[i]).X;
                    // Strict less-than: a line that would exactly match the width is wrapped.
                    if (lineWidth < rect.Width)
                    {
                        line += words[i];
                        // The last word gets no space, so the final line needs no trimming.
                        if (i != words.Length - 1)
                            line += " ";
                    }
                    else
                    {
                        //crop exclude last space
                        finishedString += line.TrimEnd(' ') + "\n";
                        line = words[i];
                        if (i != words.Length - 1)
                            line += " ";
                    }
                }

                // The last line is appended without a trailing newline.
                finishedString += line;

                return finishedString;
            }

            /// <summary>
            /// Draws text
            /// </summary>
            public static void DrawShadowedText(SpriteBatch batch, SpriteFont font, string text, Rectangle dest, TextHorizontalAlignment horizontal, TextVerticalAlignment vertical, Color color, Vector2 shadowOffset, Color shadowColor)
            {
                // The shadow pass goes first so the main text is drawn over it; the offset is
                // truncated to whole pixels, e.g. (2.7, 2.7) shifts by (2, 2).
                TextDrawer.DrawText(batch, font, text, new Rectangle(dest.X + (int)shadowOffset.X, dest.Y + (int)shadowOffset.Y, dest.Width, dest.Height), horizontal, vertical, shadowColor);
                TextDrawer.DrawText(batch, font, text, dest, horizontal, vertical, color);
            }

            /// <summary>
            /// Draws text
            /// </summary>
            public static void DrawText(SpriteBatch batch, SpriteFont font, string text, Rectangle dest, TextHorizontalAlignment horizontal, TextVerticalAlignment vertical, Color color)
            {
                // Empty text or no font draws nothing.
                if (text == "")
                    return;

                if (font == null)
                    return;

                string[] lines = TextDrawer.TextToLines(text);

                // One entry per line; the horizontal branches below fill the entries, and the
                // vertical pass only changes y and offset.Y on them.
                TextToDraw[] textToDraw = new TextToDraw[lines.Length];

                //horizontal alignment

                if (horizontal == TextHorizontalAlignment.Left)
                {
                    // Left: every line starts at dest.X, and lines stack down from dest.Y every
                    // font.LineSpacing pixels; this y stays as the Top placement when vertical is
                    // neither Center nor Bottom.
                    for (int i = 0; i < lines.Length; i++)
                    {
                        textToDraw[i] = new TextToDraw();
                        textToDraw[i].x = dest.X;
                        textToDraw[i].y = dest.Y + i * font.LineSpacing;
                        textToDraw[i].text = lines[i];
                        textToDraw[i].color = color;
                        textToDraw[i].offset = font.MeasureString(lines[i]) / 2.0f;
                    }
                }
                else if (horizontal == TextHorizontalAlignment.Center)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Vector2 size = font.MeasureString(lines[i]);
                        textToDraw[i] = new TextToDraw();
                        // Example: dest.X 100, width 200 and a 50-pixel line give x = 100 + 100 -
                        // 25 = 175, spanning 175 to 225.
                        textToDraw[i].x = dest.X + dest.Width / 2 - (int)(size.X / 2.0f);
                        textToDraw[i].y = dest.Y + i * font.LineSpacing;
                        textToDraw[i].text = lines[i];
                        textToDraw[i].color = color;
                        textToDraw[i].offset = size / 2.0f;
                    }
                }
                else if (horizontal == TextHorizontalAlignment.Right)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Vector2 size = font.MeasureString(lines[i]);
                        textToDraw[i] = new TextToDraw();
                        // The line's right edge meets dest.Right: a 50-pixel line in a rectangle
                        // ending at 300 starts at 250.
                        textToDraw[i].x = dest.Right - (int)size.X;
                        textToDraw[i].y = dest.Y + i * font.LineSpacing;
                        textToDraw[i].text = lines[i];
                        textToDraw[i].color = color;
                        textToDraw[i].offset = size / 2.0f;
                    }
                }

                //vertical alignment

                if (vertical == TextVerticalAlignment.Center)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Vector2 size = font.MeasureString(lines[i]);
                        // The whole block of lines.Length * LineSpacing pixels is centred, then
                        // each line stacks inside it; integer division rounds the halves down.
                        // Example: dest.Y 0, height 100 and three lines at spacing 20 give 50 - 30
                        // + 20i, so y = 20, 40, 60.
                        textToDraw[i].y = dest.Y + dest.Height / 2 - lines.Length * font.LineSpacing / 2 + i * font.LineSpacing;
                        textToDraw[i].offset.Y = size.Y / 2.0f;
                    }
                }
                else if (vertical == TextVerticalAlignment.Bottom)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Vector2 size = font.MeasureString(lines[i]);
                        // Counts back from the bottom, so the last line (i = n - 1) starts one
                        // LineSpacing above dest.Bottom; with Bottom 100 and three lines at 20,
                        // the tops are 40, 60 and 80.
                        textToDraw[i].y = dest.Bottom - (lines.Length - i) * font.LineSpacing;
                        textToDraw[i].offset.Y = size.Y / 2.0f;
                    }
                }

                //draw

                for (int i = 0; i < textToDraw.Length; i++)
                {
                    // Drawn unscaled at the integer top-left of the line.
                    batch.DrawString(font, textToDraw[i].text, new Vector2(textToDraw[i].x, textToDraw[i].y), textToDraw[i].color);
                }
            }

            /// <summary>
            /// Draws text, scaled, and draws from text origin.
            /// </summary>
            public static void DrawScaledText(SpriteBatch batch, SpriteFont font, string text, Rectangle dest, TextHorizontalAlignment horizontal, TextVerticalAlignment vertical, Color color, float scale, bool drawFromOrigin)
            {
                // Same two-pass layout as DrawText, but widths and line spacing are multiplied by
                // scale before positions are worked out, and each line's position is truncated to
                // whole pixels on its own.
                if (text == "")
                    return;

                if (font == null)
                    return;

                string[] lines = TextDrawer.TextToLines(text);
                // Float spacing: LineSpacing 20 at scale 1.5 gives 30, so line i sits (int)(i *
                // 30) below the top.
                float lineSpacing = font.LineSpacing * scale;

                TextToDraw[] textToDraw = new TextToDraw[lines.Length];

                //horizontal alignment

                if (horizontal == TextHorizontalAlignment.Left)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        textToDraw[i] = new TextToDraw();
                        textToDraw[i].x = dest.X;
                        textToDraw[i].y = dest.Y + (int)(i * lineSpacing);
                        textToDraw[i].text = lines[i];
                        textToDraw[i].color = color;
                        textToDraw[i].offset = font.MeasureString(lines[i]) / 2.0f;
                    }
                }
                else if (horizontal == TextHorizontalAlignment.Center)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Vector2 size = font.MeasureString(lines[i]);
                        textToDraw[i] = new TextToDraw();
                        // Centring uses the scaled width: dest.X 0, width 200 and a 50-pixel line
                        // at scale 2 give 100 - 50 = 50, so the 100-pixel line spans 50 to 150.
                        textToDraw[i].x = dest.X + dest.Width / 2 - (int)(size.X * scale / 2.0f);
                        textToDraw[i].y = dest.Y + (int)(i * lineSpacing);
                        textToDraw[i].text = lines[i];
                        textToDraw[i].color = color;
                        textToDraw[i].offset = size / 2.0f;
                    }
                }
                else if (horizontal == TextHorizontalAlignment.Right)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Vector2 size = font.MeasureString(lines[i]);
                        textToDraw[i] = new TextToDraw();
                        // Scaled width again, so the drawn right edge meets dest.Right.
                        textToDraw[i].x = dest.Right - (int)(size.X * scale);
                        textToDraw[i].y = dest.Y + (int)(i * lineSpacing);
                        textToDraw[i].text = lines[i];
                        textToDraw[i].color = color;
                        textToDraw[i].offset = size / 2.0f;
                    }
                }

                //vertical alignment

                if (vertical == TextVerticalAlignment.Center)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Vector2 size = font.MeasureString(lines[i]);
                        // Each term is truncated separately. With height 100, three lines and
                        // spacing 30 (scale 1.5), this gives 50 - 45 + 30i, so y = 5, 35, 65.
                        textToDraw[i].y = dest.Y + dest.Height / 2 - (int)(lines.Length * lineSpacing / 2) + (int)(i * lineSpacing);
                        textToDraw[i].offset.Y = size.Y / 2.0f;
                    }
                }
                else if (vertical == TextVerticalAlignment.Bottom)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Vector2 size = font.MeasureString(lines[i]);
                        // The last line's top is one scaled line spacing above dest.Bottom.
                        textToDraw[i].y = dest.Bottom - (int)((lines.Length - i) * lineSpacing);
                        textToDraw[i].offset.Y = size.Y / 2.0f;
                    }
                }

                //draw

                for (int i = 0; i < textToDraw.Length; i++)
                {
                    // Without drawFromOrigin the origin is zero and each line is drawn from its
                    // top-left.
                    if (drawFromOrigin == false)
                        textToDraw[i].offset = Vector2.Zero;

                    // DrawString puts the origin at the given position and scales around it, so
                    // adding offset * scale cancels that shift. The top-left therefore lands on
                    // (x, y) either way, and with rotation 0 both settings of drawFromOrigin place
                    // the text alike. Layer depth is 1.
                    batch.DrawString(font, textToDraw[i].text, new Vector2(textToDraw[i].x, textToDraw[i].y) + textToDraw[i].offset * scale, textToDraw[i].color, 0f, textToDraw[i].offset, scale, SpriteEffects.None, 1f);
                }
            }

            /// <summary>
            /// One laid-out line: its text and colour, integer top-left x and y, and offset, half
            /// its unscaled measured size, which DrawScaledText uses as the DrawString origin.
            /// </summary>
            private struct TextToDraw
            {
                public string text;
                public int x;
                public int y;
                public Vector2 offset;
                public Color color;
            }
        }
    }
}
