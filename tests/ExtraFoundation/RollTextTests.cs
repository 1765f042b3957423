using System.Linq;
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 1: rolling and flipping text reach the new text over frames.</summary>
    public class RollTextTests : UITest
    {
        /// <summary>The characters the rolling items show at rest, left to right.</summary>
        private static string Shown(Component owner)
        {
            // Items count as at rest when near y = 0. The owner's own Text is excluded, and the
            // items are read left to right.
            return new string(owner.GetComponentsInChildren<Text>()
                .Where(t => t.transform != owner.transform && Mathf.Abs(t.rectTransform.anchoredPosition.y) < 0.01f)
                .OrderBy(t => t.rectTransform.anchoredPosition.x)
                .Select(t => t.text[0]).ToArray());
        }

        /// <summary>The text of the rolling line's item at rest.</summary>
        private static string Front(UILineRollText line)
        {
            // Blank items at rest are skipped.
            return line.GetComponentsInChildren<Text>().Single(t => t.rectTransform.anchoredPosition.y == 0f && t.text != " ").text;
        }

        [Fact]
        public void TextsRollAndFlipToTheNewText()
        {
            GameObject rollObject = Ui("Roll", null);
            ((RectTransform)rollObject.transform).sizeDelta = new Vector2(200f, 40f);
            UIRollText roll = rollObject.AddComponent<UIRollText>();
            roll.fontSize = 20;
            roll.skipOnceRoll = false;
            roll.text = "12";
            Assert.NotNull(rollObject.GetComponent<RectMask2D>());
            // Two characters give four items.
            Assert.Equal(4, rollObject.GetComponentsInChildren<UIRollWordItem>().Length);
            Assert.Equal("12", Shown(roll));

            roll.text = "15";
            EngineLoop.Frame();
            // One frame is not enough; the roll is still under way.
            Assert.NotEqual("15", Shown(roll));
            Assert.True(EngineLoop.RunUntil(() => Shown(roll) == "15", 100));

            GameObject lineObject = Ui("Line", null);
            ((RectTransform)lineObject.transform).sizeDelta = new Vector2(200f, 40f);
            UILineRollText line = lineObject.AddComponent<UILineRollText>();
            line.skipOnceRoll = true;
            line.text = "AB";
            Assert.Equal("AB", Front(line));
            line.text = "AC";
            EngineLoop.Frame();
            Assert.True(Get<bool>(line, "changeing"));
            Assert.True(EngineLoop.RunUntil(() => !Get<bool>(line, "changeing"), 200));
            Assert.Equal("AC", Front(line));
            line.text = "AD";
            EngineLoop.Frame();
            // Emptying the text mid-roll must still let the roll finish.
            line.text = string.Empty;
            Assert.True(EngineLoop.RunUntil(() => !Get<bool>(line, "changeing"), 200));

            UIFlipText flip = Ui("Flip", null, typeof(UIFlipText)).GetComponent<UIFlipText>();
            // An interval of 0 lets the text flip on every frame.
            flip.flipInterval = 0f;
            flip.text = "B2";
            EngineLoop.Frame();
            // The flip passes through other letters before reaching the new text.
            Assert.NotEqual("B2", flip.text);
            Assert.True(EngineLoop.RunUntil(() => flip.text == "B2", 100));
        }

        [Fact]
        public void RollTextSetDuringARollIsKeptAndTheLatestWins()
        {
            GameObject rollObject = Ui("Roll", null);
            ((RectTransform)rollObject.transform).sizeDelta = new Vector2(200f, 40f);
            UIRollText roll = rollObject.AddComponent<UIRollText>();
            roll.text = "1";
            roll.text = "5";
            roll.text = "7";
            roll.text = "9";
            // The text reports the value being rolled to. 7 and 9, set mid-roll, are held, and
            // only the latest is reached.
            Assert.Equal("5", roll.text);

            Assert.True(EngineLoop.RunUntil(() => Shown(roll) == "9", 200));
            Assert.Equal("9", roll.text);
        }

        [Fact]
        public void FlipTextShowsAFirstLetterAndSetToEmptyClearsIt()
        {
            UIFlipText flip = Ui("Flip", null, typeof(UIFlipText)).GetComponent<UIFlipText>();
            flip.flipInterval = 0f;
            flip.text = "0";
            Assert.True(EngineLoop.RunUntil(() => flip.text == "0", 100));

            flip.text = string.Empty;
            EngineLoop.Frame();
            Assert.Equal(string.Empty, flip.text);
        }

        [Fact]
        public void FlipTextRollsAgainAfterReachingTheEndOfItsLetters()
        {
            UIFlipText flip = Ui("Flip", null, typeof(UIFlipText)).GetComponent<UIFlipText>();
            flip.flipInterval = 0f;
            flip.text = "9";
            Assert.True(EngineLoop.RunUntil(() => flip.text == "9", 100));
            // After reaching 9, an extra frame passes before the next text.
            EngineLoop.Frame();

            flip.text = "3";
            Assert.True(EngineLoop.RunUntil(() => flip.text == "3", 100));
        }
    }
}
