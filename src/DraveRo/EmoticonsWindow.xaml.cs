/*
 * A pop-up emoticon picker: each button is given its emoticon text and a shared click handler. A
 * click hides the control and raises OnAddEmoticon with that button's text. The constructor must
 * run InitializeComponent before InitializeEmoticons, since the buttons wired there are created
 * from the XAML.
 */
using System;
using System.Windows.Controls;

namespace DraveRo
{
    public partial class EmoticonsWindow : UserControl
    {
        #region Delegates
        public event Action OnAddEmoticon;
        /// <summary>
        /// Inside this class the name Action refers to this nested delegate rather than
        /// System.Action, which is why the OnAddEmoticon event above carries one string argument.
        /// </summary>
        public delegate void Action(string emoticonText);
        #endregion

        public EmoticonsWindow()
        {
            InitializeComponent();
            // Subscribing here in the constructor adds each button handler once per control
            // instance; calling InitializeEmoticons a second time would add another subscription
            // and raise OnAddEmoticon twice per click.
            InitializeEmoticons();
        }

        /// <summary>
        /// Every button shares BTNEmoticon_Click, which tells them apart only by the EmoticonButton
        /// it receives, so the text set here is what ends up inserted. btnSmilyLOL and btnSmilyGrin
        /// both carry :D, so either one inserts the same text.
        /// </summary>
        void InitializeEmoticons()
        {
            btnSmily.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmily.EmoticonText = ":)";
            btnSmilyYell.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyYell.EmoticonText = ";D";
            btnSmilySad.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilySad.EmoticonText = ":(";
            btnSmilyKiss.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyKiss.EmoticonText = ":-*";
            btnSmilyRoll.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyRoll.EmoticonText = "=))";
            btnSmilyRazz.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyRazz.EmoticonText = ":P";
            btnSmilyRollSweat.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyRollSweat.EmoticonText = ":-S";
            btnSmilyRed.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            // The escaped quote makes this the four-character text :"> .
            btnSmilyRed.EmoticonText = ":\">";
            btnSmilyWink.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyWink.EmoticonText = ";)";
            btnSmilySleep.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilySleep.EmoticonText = "|-)";
            btnSmilyZipper.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyZipper.EmoticonText = ":-#";
            btnSmilySurprise.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilySurprise.EmoticonText = ":-O";
            btnSmilyTwist.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyTwist.EmoticonText = ">:->";
            btnSmilySweat.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilySweat.EmoticonText = "(sweat)";
            btnSmilyCry.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyCry.EmoticonText = ":'(";
            btnSmilyEvil.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyEvil.EmoticonText = "(devil)";
            btnSmillyEEK.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmillyEEK.EmoticonText = ":|";
            btnSmilyConfuse.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyConfuse.EmoticonText = ":S";
            btnSmilyMad.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyMad.EmoticonText = ":@";
            btnSmilyLOL.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyLOL.EmoticonText = ":D";
            btnSmilyMrGreen.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyMrGreen.EmoticonText = "+o(";
            btnSmilyGrin.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyGrin.EmoticonText = ":D";
            btnSmilyCool.OnClick += new EmoticonButton.Click(BTNEmoticon_Click);
            btnSmilyCool.EmoticonText = "(H)";
        }

        void BTNEmoticon_Click(EmoticonButton me)
        {
            // The picker collapses before the event is raised. It therefore closes even when
            // nobody is subscribed, and a subscriber that shows it again runs after the hide.
            this.Visibility = System.Windows.Visibility.Collapsed;
            if (OnAddEmoticon != null)
                OnAddEmoticon(me.EmoticonText);
        }
    }
}
