namespace WelleNo
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;
    using Xmpp;

    /// <summary>
    /// IM Datatemplate images class
    /// </summary>
    public class IMImages
    {

        #region Titlebar images

        /// <summary>
        /// Size - 16x16
        /// </summary>
        private static BitmapImage endCallIcon = new BitmapImage(new Uri("Images/DialPadButtons/EndCallIcon.png", UriKind.Relative));

        /// <summary>
        /// Gets the end call icon.
        /// Size - 16x16
        /// </summary>
        /// <value>
        /// The end call icon.
        /// </value>
        public static BitmapImage EndCallIcon
        {
            get
            {
                return endCallIcon;
            }
        }

        /// <summary>
        /// Size - 16x16
        /// </summary>
        private static BitmapImage makeCallIcon = new BitmapImage(new Uri("Images/DialPadButtons/DialButtonIcon.png", UriKind.Relative));

        /// <summary>
        /// Gets the make call icon.
        /// Size - 16x16
        /// </summary>
        /// <value>
        /// The make call icon.
        /// </value>
        public static BitmapImage MakeCallIcon
        {
            get
            {
                return makeCallIcon;
            }
        }

        /// <summary>
        /// Size - 14x14
        /// </summary>
        private static BitmapImage dialerActionSmallGreen_Normal = new BitmapImage(new Uri("Images/DialPadButtons/DialerActionSmallGreen_Normal.png", UriKind.Relative));

        /// <summary>
        /// Gets the dialer action small green_ normal.
        /// Size - 14x14
        /// </summary>
        /// <value>
        /// The dialer action small green_ normal.
        /// </value>
        public static BitmapImage DialerActionSmallGreen_Normal
        {
            get
            {
                return dialerActionSmallGreen_Normal;
            }
        }

        /// <summary>
        /// Size - 14x14
        /// </summary>
        private static BitmapImage dialerActionSmallGreen_Hover = new BitmapImage(new Uri("Images/DialPadButtons/DialerActionSmallGreen_Hover.png", UriKind.Relative));

        /// <summary>
        /// Gets the dialer action small green_ hover.
        /// Size - 14x14
        /// </summary>
        /// <value>
        /// The dialer action small green_ hover.
        /// </value>
        public static BitmapImage DialerActionSmallGreen_Hover
        {
            get
            {
                return dialerActionSmallGreen_Hover;
            }
        }

        /// <summary>
        /// Size - 14x14
        /// </summary>
        private static BitmapImage dialerActionSmallGreen_Pressed = new BitmapImage(new Uri("Images/DialPadButtons/DialerActionSmallGreen_Pressed.png", UriKind.Relative));

        /// <summary>
        /// Gets the dialer action small green_ pressed.
        /// Size - 14x14
        /// </summary>
        /// <value>
        /// The dialer action small green_ pressed.
        /// </value>
        public static BitmapImage DialerActionSmallGreen_Pressed
        {
            get
            {
                return dialerActionSmallGreen_Pressed;
            }
        }

        /// <summary>
        /// Size - 14x14
        /// </summary>
        private static BitmapImage dialerActionSmallRed_Normal = new BitmapImage(new Uri("Images/DialPadButtons/DialerActionSmallRed_Normal.png", UriKind.Relative));
        /// <summary>
        /// Gets the dialer action small red_ normal.
        /// Size - 14x14
        /// </summary>
        /// <value>
        /// The dialer action small red_ normal.
        /// </value>
        public static BitmapImage DialerActionSmallRed_Normal
        {
            get
            {
                return dialerActionSmallRed_Normal;
            }
        }

        /// <summary>
        /// Size - 14x14
        /// </summary>
        private static BitmapImage dialerActionSmallRed_Hover = new BitmapImage(new Uri("Images/DialPadButtons/DialerActionSmallRed_Hover.png", UriKind.Relative));
        /// <summary>
        /// Gets the dialer action small red_ hover.
        /// Size - 14x14
        /// </summary>
        /// <value>
        /// The dialer action small red_ hover.
        /// </value>
        public static BitmapImage DialerActionSmallRed_Hover
        {
            get
            {
                return dialerActionSmallRed_Hover;
            }
        }

        /// <summary>
        /// Size - 14x14
        /// </summary>
        private static BitmapImage dialerActionSmallRed_Pressed = new BitmapImage(new Uri("Images/DialPadButtons/DialerActionSmallRed_Pressed.png", UriKind.Relative));
        /// <summary>
        /// Gets the dialer action small red_ pressed.
        /// Size - 14x14
        /// </summary>
        /// <value>
        /// The dialer action small red_ pressed.
        /// </value>
        public static BitmapImage DialerActionSmallRed_Pressed
        {
            get
            {
                return dialerActionSmallRed_Pressed;
            }
        }

        #endregion

        #region TweetDataTemplate Images

        /// <summary>
        /// Size 24x24
        /// </summary>
        private static BitmapImage replyTweet = new BitmapImage(new Uri("Images/Twitter/reply.png", UriKind.Relative));
        /// <summary>
        /// Gets the reply tweet.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The reply tweet.
        /// </value>
        public static BitmapImage ReplyTweet
        {
            get
            {
                return replyTweet;
            }
        }

        /// <summary>
        /// Size 24x24
        /// </summary>
        private static BitmapImage replyTweetHover = new BitmapImage(new Uri("Images/Twitter/reply_hover.png", UriKind.Relative));
        /// <summary>
        /// Gets the reply tweet hover.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The reply tweet hover.
        /// </value>
        public static BitmapImage ReplyTweetHover
        {
            get
            {
                return replyTweetHover;
            }
        }

        /// <summary>
        /// Size 24x24
        /// </summary>
        private static BitmapImage retweet = new BitmapImage(new Uri("Images/Twitter/retweet.png", UriKind.Relative));
        /// <summary>
        /// Gets the retweet.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The retweet.
        /// </value>
        public static BitmapImage Retweet
        {
            get
            {
                return retweet;
            }
        }

        /// <summary>
        /// Size 24x24
        /// </summary>
        private static BitmapImage retweetHover = new BitmapImage(new Uri("Images/Twitter/retweet_hover.png", UriKind.Relative));

        /// <summary>
        /// Gets the retweet hover.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The retweet hover.
        /// </value>
        public static BitmapImage RetweetHover
        {
            get
            {
                return retweetHover;
            }
        }

        /// <summary>
        /// Size 24x24
        /// </summary>
        private static BitmapImage directMessage = new BitmapImage(new Uri("Images/Twitter/DirectMessage.png", UriKind.Relative));
        /// <summary>
        /// Gets the direct message.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The direct message.
        /// </value>
        public static BitmapImage DirectMessage
        {
            get
            {
                return directMessage;
            }
        }

        /// <summary>
        /// Size 24x24
        /// </summary>
        private static BitmapImage directMessageHover = new BitmapImage(new Uri("Images/Twitter/DirectMessage_Hover.png", UriKind.Relative));

        /// <summary>
        /// Gets the direct message hover.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The direct message hover.
        /// </value>
        public static BitmapImage DirectMessageHover
        {
            get
            {
                return directMessageHover;
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Every image in this class is created once, when IMImages is first touched, and is shared
        /// by every caller. A change to one of these instances shows up everywhere it is bound.
        /// </summary>
        private static BitmapImage add = new BitmapImage(new Uri("Images/Actions/Add.png", UriKind.Relative));
        /// <summary>
        /// Gets the add.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The add.
        /// </value>
        public static BitmapImage Add
        {
            get
            {
                return IMImages.add;
            }
        }

        #region SMS Specific Images

        /// <summary>
        /// The SMS add-contact button uses three separate files, one each for the normal, hover and
        /// clicked states. The template swaps between them instead of restyling a single image.
        /// </summary>
        private static BitmapImage smsAddContactNormal = new BitmapImage(new Uri("Images/Actions/SmsAddContactNormal.png", UriKind.Relative));
        /// <summary>
        /// Gets the SMS add contact normal.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The SMS add contact normal.
        /// </value>
        public static BitmapImage SMSAddContactNormal
        {
            get
            {
                return IMImages.smsAddContactNormal;
            }
        }

        private static BitmapImage smsAddContactHover = new BitmapImage(new Uri("Images/Actions/SmsAddContactHover.png", UriKind.Relative));
        /// <summary>
        /// Gets the SMS add contact hover.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The SMS add contact hover.
        /// </value>
        public static BitmapImage SMSAddContactHover
        {
            get
            {
                return IMImages.smsAddContactHover;
            }
        }

        /// <summary>
        /// This is the pressed state for the SMS add-contact button, paired with the Normal and
        /// Hover images above.
        /// </summary>
        private static BitmapImage smsAddContactClicked = new BitmapImage(new Uri("Images/Actions/SmsAddContactClicked.png", UriKind.Relative));

        /// <summary>
        /// This returns the shared instance, so it must not be modified by a caller.
        /// </summary>
        public static BitmapImage SMSAddContactClicked
        {
            get
            {
                return IMImages.smsAddContactClicked;
            }
        }

        #endregion

        #endregion

        #region TitleBar

        /// <summary>
        /// The relative path is resolved by WPF when the image loads. A wrong or missing file
        /// surfaces at load time, not at compile time.
        /// </summary>
        private static BitmapImage close = new BitmapImage(new Uri("Images/TitleButtons/close.png", UriKind.Relative));
        /// <summary>
        /// Gets the close.
        /// Size 16x16
        /// </summary>
        /// <value>
        /// The close.
        /// </value>
        public static BitmapImage Close
        {
            get
            {
                return IMImages.close;
            }
        }

        private static BitmapImage maximize = new BitmapImage(new Uri("Images/TitleButtons/max.png", UriKind.Relative));
        /// <summary>
        /// Gets the maximize.
        /// Size 16x16
        /// </summary>
        /// <value>
        /// The maximize.
        /// </value>
        public static BitmapImage Maximize
        {
            get
            {
                return IMImages.maximize;
            }
        }

        private static BitmapImage minimize = new BitmapImage(new Uri("Images/TitleButtons/min.png", UriKind.Relative));
        /// <summary>
        /// Gets the minimize.
        /// Size 16x16
        /// </summary>
        /// <value>
        /// The minimize.
        /// </value>
        public static BitmapImage Minimize
        {
            get
            {
                return IMImages.minimize;
            }
        }

        /// <summary>
        /// Logout is served from lock.png, so the file name does not match the property.
        /// </summary>
        private static BitmapImage logout = new BitmapImage(new Uri("Images/TitleButtons/lock.png", UriKind.Relative));
        /// <summary>
        /// Gets the logout.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The logout.
        /// </value>
        public static BitmapImage Logout
        {
            get
            {
                return IMImages.logout;
            }
        }

        #endregion

        #region Main Tabs
        /// <summary>
        /// Dialer Tab Item Normail State (Not Selected)
        /// Size 30x30
        /// </summary>
        private static BitmapImage dialerTabNormal = new BitmapImage(new Uri("Images/TabItems/DialerTabItemNS.png", UriKind.Relative));
        /// <summary>
        /// Gets the dialer tab normal.
        /// </summary>
        /// <value>
        /// The dialer tab normal.
        /// </value>
        public static BitmapImage DialerTabNormal
        {
            get
            {
                return IMImages.dialerTabNormal;
            }
        }

        /// <summary>
        /// Dialer Tab Item Selected State 
        /// Size 30x30
        /// </summary>
        private static BitmapImage dialerTabSelected = new BitmapImage(new Uri("Images/TabItems/DialerTabItem.png", UriKind.Relative));
        /// <summary>
        /// Gets the dialer tab selected.
        /// </summary>
        /// <value>
        /// The dialer tab selected.
        /// </value>
        public static BitmapImage DialerTabSelected
        {
            get
            {
                return IMImages.dialerTabSelected;
            }
        }

        /// <summary>
        /// SMS Tab Item Normal State (Not Selected)
        /// Size 30x30
        /// </summary>
        private static BitmapImage sMSTabNormal = new BitmapImage(new Uri("Images/TabItems/SMSTabItemN.png", UriKind.Relative));
        /// <summary>
        /// Gets the SMS tab normal.
        /// </summary>
        /// <value>
        /// The SMS tab normal.
        /// </value>
        public static BitmapImage SMSTabNormal
        {
            get
            {
                return IMImages.sMSTabNormal;
            }
        }

        /// <summary>
        /// SMS Tab Item Selected State 
        /// Size 30x30
        /// </summary>
        private static BitmapImage sMSTabSelected = new BitmapImage(new Uri("Images/TabItems/SMSTabItem.png", UriKind.Relative));
        /// <summary>
        /// Gets the SMS tab selected.
        /// </summary>
        /// <value>
        /// The SMS tab selected.
        /// </value>
        public static BitmapImage SMSTabSelected
        {
            get
            {
                return IMImages.sMSTabSelected;
            }
        }

        /// <summary>
        /// IM Tab Item Normal State (Not Selected)
        /// Size 30x30
        /// </summary>
        private static BitmapImage iMTabNormal = new BitmapImage(new Uri("Images/TabItems/IMTabItemNS.png", UriKind.Relative));
        /// <summary>
        /// Gets the IM tab normal.
        /// </summary>
        /// <value>
        /// The IM tab normal.
        /// </value>
        public static BitmapImage IMTabNormal
        {
            get
            {
                return IMImages.iMTabNormal;
            }
        }

        /// <summary>
        /// IM Tab Item Selected State
        /// Size 30x30
        /// </summary>
        private static BitmapImage iMTabSelected = new BitmapImage(new Uri("Images/TabItems/IMTabItem.png", UriKind.Relative));
        /// <summary>
        /// Gets the IM tab selected.
        /// </summary>
        /// <value>
        /// The IM tab selected.
        /// </value>
        public static BitmapImage IMTabSelected
        {
            get
            {
                return IMImages.iMTabSelected;
            }
        }

        /// <summary>
        /// Settings Tab Item Normal State (Not Selected)
        /// Size 30x30
        /// </summary>
        private static BitmapImage settingsTabNormal = new BitmapImage(new Uri("Images/TabItems/SettingsTabItemNS.png", UriKind.Relative));
        /// <summary>
        /// Gets the settings tab normal.
        /// </summary>
        /// <value>
        /// The settings tab normal.
        /// </value>
        public static BitmapImage SettingsTabNormal
        {
            get
            {
                return IMImages.settingsTabNormal;
            }
        }

        /// <summary>
        /// Setting Tab Item Selected State
        /// Size 30x30
        /// </summary>
        private static BitmapImage settingsTabSelected = new BitmapImage(new Uri("Images/TabItems/SettingsTabItem.png", UriKind.Relative));
        /// <summary>
        /// Gets the settings tab selected.
        /// </summary>
        /// <value>
        /// The settings tab selected.
        /// </value>
        public static BitmapImage SettingsTabSelected
        {
            get
            {
                return IMImages.settingsTabSelected;
            }
        }

        /// <summary>
        /// Twitter Tab Item Normal State (Not Selected)
        /// Size 30x30
        /// </summary>
        private static BitmapImage twitterTabNormal = new BitmapImage(new Uri("Images/TabItems/TwitterTabItemNS.png", UriKind.Relative));
        /// <summary>
        /// Gets the twitter tab normal.
        /// </summary>
        /// <value>
        /// The twitter tab normal.
        /// </value>
        public static BitmapImage TwitterTabNormal
        {
            get
            {
                return IMImages.twitterTabNormal;
            }
        }

        /// <summary>
        /// Twitter Tab Item Selected State
        /// Size 30x30
        /// </summary>
        private static BitmapImage twitterTabSelected = new BitmapImage(new Uri("Images/TabItems/TwitterTabItem.png", UriKind.Relative));
        /// <summary>
        /// Gets the twitter tab selected.
        /// </summary>
        /// <value>
        /// The twitter tab selected.
        /// </value>
        public static BitmapImage TwitterTabSelected
        {
            get
            {
                return IMImages.twitterTabSelected;
            }
        }

        #endregion

        #region Contacts List View Items Images

        /// <summary>
        /// Size 24x24
        /// </summary>
        private static BitmapImage makeCall = new BitmapImage(new Uri("Images/Actions/MakeCall.png", UriKind.Relative));
        /// <summary>
        /// Gets the make call.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The make call.
        /// </value>
        public static BitmapImage MakeCall
        {
            get
            {
                return IMImages.makeCall;
            }
        }

        /// <summary>
        /// Chat Image
        /// Size 24x24
        /// </summary>
        private static BitmapImage chat = new BitmapImage(new Uri("Images/Actions/ChatWithContact.png", UriKind.Relative));
        /// <summary>
        /// Gets the chat.
        /// </summary>
        /// <value>
        /// The chat.
        /// </value>
        public static BitmapImage Chat
        {
            get
            {
                return IMImages.chat;
            }
        }

        /// <summary>
        /// Send SMS Image
        /// Size 24x24
        /// </summary>
        private static BitmapImage sendSMS = new BitmapImage(new Uri("Images/Actions/SendSMS.png", UriKind.Relative));
        /// <summary>
        /// Gets the send SMS.
        /// </summary>
        /// <value>
        /// The send SMS.
        /// </value>
        public static BitmapImage SendSMS
        {
            get
            {
                return IMImages.sendSMS;
            }
        }

        /// <summary>
        /// Delete Contact Image
        /// Size 24x24
        /// </summary>
        private static BitmapImage remove = new BitmapImage(new Uri("Images/Actions/DeleteContact.png", UriKind.Relative));
        /// <summary>
        /// Gets the remove.
        /// </summary>
        /// <value>
        /// The remove.
        /// </value>
        public static BitmapImage Remove
        {
            get
            {
                return IMImages.remove;
            }
        }

        /// <summary>
        /// Delete Contact Image
        /// Size 24x24
        /// </summary>
        private static BitmapImage removeHover = new BitmapImage(new Uri("Images/Actions/DeleteContactHover.png", UriKind.Relative));

        /// <summary>
        /// Gets the remove hover.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The remove hover.
        /// </value>
        public static BitmapImage RemoveHover
        {
            get
            {
                return IMImages.removeHover;
            }
        }

        /// <summary>
        /// Delete Contact Image
        /// Size 24x24
        /// </summary>
        private static BitmapImage removePressed = new BitmapImage(new Uri("Images/Actions/DeleteContactPressed.png", UriKind.Relative));
       
        /// <summary>
        /// Gets the remove pressed.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The remove pressed.
        /// </value>
        public static BitmapImage RemovePressed
        {
            get
            {
                return IMImages.removePressed;
            }
        }

        #endregion

        #region Emoticon Images

        /// <summary>
        /// The inactive state is EmoticonsInActive.png, but the active state below uses
        /// EmoticonActive.png without the "s". Keep the two file names distinct when renaming.
        /// </summary>
        private static BitmapImage emoticonsInActive = new BitmapImage(new Uri("Images/Actions/EmoticonsInActive.png", UriKind.Relative));
        /// <summary>
        /// Gets the emoticons in active.
        /// </summary>
        /// <value>
        /// The emoticons in active.
        /// </value>
        public static BitmapImage EmoticonsInActive
        {
            get
            {
                return IMImages.emoticonsInActive;
            }
        }

        private static BitmapImage emoticonsActive = new BitmapImage(new Uri("Images/Actions/EmoticonActive.png", UriKind.Relative));
        /// <summary>
        /// Gets the emoticons active.
        /// </summary>
        /// <value>
        /// The emoticons active.
        /// </value>
        public static BitmapImage EmoticonsActive
        {
            get
            {
                return IMImages.emoticonsActive;
            }
        }

        #endregion

        #region Contact Image

        /// <summary>
        /// Default Contact Image
        /// Size 48x48
        /// </summary>
        private static BitmapImage defaultContact = new BitmapImage(new Uri("Images/DefaultContact.png", UriKind.Relative));
        /// <summary>
        /// Gets the default contact.
        /// </summary>
        /// <value>
        /// The default contact.
        /// </value>
        public static BitmapImage DefaultContact
        {
            get
            {
                return IMImages.defaultContact;
            }
        }

        /// <summary>
        /// Default Contact - Dark Theme Image
        /// Size 48x48
        /// </summary>
        private static BitmapImage defaultContactDark = new BitmapImage(new Uri("Images/DefaultContact_Dark.png", UriKind.Relative));
        /// <summary>
        /// Gets the default contact dark.
        /// </summary>
        /// <value>
        /// The default contact dark.
        /// </value>
        public static BitmapImage DefaultContactDark
        {
            get
            {
                return IMImages.defaultContactDark;
            }
        }

        #endregion

        #region Call Status

        /// <summary>
        /// Call Missed Image
        /// Size 24x24
        /// </summary>
        private static BitmapImage callMissed = new BitmapImage(new Uri("Images/CallStatus/missed.png", UriKind.Relative));
        /// <summary>
        /// Gets the call missed.
        /// </summary>
        /// <value>
        /// The call missed.
        /// </value>
        public static BitmapImage CallMissed
        {
            get
            {
                return IMImages.callMissed;
            }
        }

        /// <summary>
        /// Call Received Image
        /// Size 24x24
        /// </summary>
        private static BitmapImage callReceived = new BitmapImage(new Uri("Images/CallStatus/received.png", UriKind.Relative));
        /// <summary>
        /// Gets the call received.
        /// </summary>
        /// <value>
        /// The call received.
        /// </value>
        public static BitmapImage CallReceived
        {
            get
            {
                return IMImages.callReceived;
            }
        }

        /// <summary>
        /// Call Dialed Image
        /// Size 24x24
        /// </summary>
        private static BitmapImage callDialed = new BitmapImage(new Uri("Images/CallStatus/dialed.png", UriKind.Relative));
        /// <summary>
        /// Gets the call dialed.
        /// </summary>
        /// <value>
        /// The call dialed.
        /// </value>
        public static BitmapImage CallDialed
        {
            get
            {
                return IMImages.callDialed;
            }
        }
        #endregion

        #region Incoming Call images

        /// <summary>
        /// Zenbenex Incoming Call Image
        /// Size 32x32
        /// </summary>
        private static BitmapImage zenbenexCallIncoming = new BitmapImage(new Uri("Images/CallIncoming/calling_default.png", UriKind.Relative));
        /// <summary>
        /// Gets the zenbenex call incoming.
        /// </summary>
        /// <value>
        /// The zenbenex call incoming.
        /// </value>
        public static BitmapImage ZenbenexCallIncoming
        {
            get
            {
                return IMImages.zenbenexCallIncoming;
            }
        }
        
        /// <summary>
        /// GTalk Incoming Call Image
        /// Size 32x32
        /// </summary>
        private static BitmapImage gTalkCallIncoming = new BitmapImage(new Uri("Images/CallIncoming/calling_gtalk.png", UriKind.Relative));
        /// <summary>
        /// Gets the GTalk call incoming.
        /// </summary>
        /// <value>
        /// The GTalk call incoming.
        /// </value>
        public static BitmapImage GTalkCallIncoming
        {
            get
            {
                return IMImages.gTalkCallIncoming;
            }
        }
        
        /// <summary>
        /// Skype Incoming Call Image
        /// Size 32x32
        /// </summary>
        private static BitmapImage skypeCallIncoming = new BitmapImage(new Uri("Images/CallIncoming/calling_skype.png", UriKind.Relative));
        /// <summary>
        /// Gets the skype call incoming.
        /// </summary>
        /// <value>
        /// The skype call incoming.
        /// </value>
        public static BitmapImage SkypeCallIncoming
        {
            get
            {
                return IMImages.skypeCallIncoming;
            }
        }

        #endregion

        #region Gateway Status Images

        /// <summary>
        /// Got Gateway Status - Online
        /// </summary>
        private static BitmapImage online = new BitmapImage(new Uri("Images/Statuses/online.png", UriKind.Relative));
        /// <summary>
        /// Gets the online.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The online.
        /// </value>
        public static BitmapImage Online
        {
            get
            {
                return IMImages.online;
            }
        }

        /// <summary>
        /// Got Gateway Status - Offline
        /// </summary>
        private static BitmapImage offline = new BitmapImage(new Uri("Images/Statuses/offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the offline.
        /// Size 24x24
        /// </summary>
        /// <value>
        /// The offline.
        /// </value>
        public static BitmapImage Offline
        {
            get
            {
                return IMImages.offline;
            }
        }

        #endregion

        #region Gateway List Images
        /// <summary>
        /// Zenbenex Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage zenbenex = new BitmapImage(new Uri("Images/Gateways/Zenbenex-128.png", UriKind.Relative));
        /// <summary>
        /// Gets the zenbenex.
        /// </summary>
        /// <value>
        /// The zenbenex.
        /// </value>
        public static BitmapImage Zenbenex
        {
            get
            {
                return IMImages.zenbenex;
            }
        }

        /// <summary>
        /// Hotmail Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage hotmail = new BitmapImage(new Uri("Images/Gateways/MSN-60.png", UriKind.Relative));
        /// <summary>
        /// Gets the hotmail.
        /// </summary>
        /// <value>
        /// The hotmail.
        /// </value>
        public static BitmapImage Hotmail
        {
            get
            {
                return IMImages.hotmail;
            }
        }

        /// <summary>
        /// Hotmail Mirrored Gateway List Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage hotmailMirrored = new BitmapImage(new Uri("Images/Gateways/MSN_Mirrored.png", UriKind.Relative));
        /// <summary>
        /// Gets the hotmail mirrored.
        /// </summary>
        /// <value>
        /// The hotmail mirrored.
        /// </value>
        public static BitmapImage HotmailMirrored
        {
            get
            {
                return IMImages.hotmailMirrored;
            }
        }

        /// <summary>
        /// Google Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage google = new BitmapImage(new Uri("Images/Gateways/GTalk-60.png", UriKind.Relative));
        /// <summary>
        /// Gets the google.
        /// </summary>
        /// <value>
        /// The google.
        /// </value>
        public static BitmapImage Google
        {
            get
            {
                return IMImages.google;
            }
        }

        /// <summary>
        /// Google Mirrored Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage googleMirrored = new BitmapImage(new Uri("Images/Gateways/GTalk_Mirrored.png", UriKind.Relative));
        /// <summary>
        /// Gets the google mirrored.
        /// </summary>
        /// <value>
        /// The google mirrored.
        /// </value>
        public static BitmapImage GoogleMirrored
        {
            get
            {
                return IMImages.googleMirrored;
            }
        }

        /// <summary>
        /// Yahoo Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage yahoo = new BitmapImage(new Uri("Images/Gateways/Yahoo-60.png", UriKind.Relative));
        /// <summary>
        /// Gets the yahoo.
        /// </summary>
        /// <value>
        /// The yahoo.
        /// </value>
        public static BitmapImage Yahoo
        {
            get
            {
                return IMImages.yahoo;
            }
        }

        /// <summary>
        /// Yahoo Mirrored Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage yahooMirrored = new BitmapImage(new Uri("Images/Gateways/Yahoo_Mirrored.png", UriKind.Relative));
        /// <summary>
        /// Gets the yahoo mirrored.
        /// </summary>
        /// <value>
        /// The yahoo mirrored.
        /// </value>
        public static BitmapImage YahooMirrored
        {
            get
            {
                return IMImages.yahooMirrored;
            }
        }

        /// <summary>
        /// Skype Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage skype = new BitmapImage(new Uri("Images/Gateways/Skype-60.png", UriKind.Relative));
        /// <summary>
        /// Gets the skype.
        /// </summary>
        /// <value>
        /// The skype.
        /// </value>
        public static BitmapImage Skype
        {
            get
            {
                return IMImages.skype;
            }
        }

        /// <summary>
        /// Skype Mirrored Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage skypeMirrored = new BitmapImage(new Uri("Images/Gateways/Skype_Mirrored.png", UriKind.Relative));
        /// <summary>
        /// Gets the skype mirrored.
        /// </summary>
        /// <value>
        /// The skype mirrored.
        /// </value>
        public static BitmapImage SkypeMirrored
        {
            get
            {
                return IMImages.skypeMirrored;
            }
        }

        /// <summary>
        /// Aol Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage aOL = new BitmapImage(new Uri("Images/Gateways/Aim-60.png", UriKind.Relative));
        /// <summary>
        /// Gets the a OL.
        /// </summary>
        /// <value>
        /// The a OL.
        /// </value>
        public static BitmapImage AOL
        {
            get
            {
                return IMImages.aOL;
            }
        }

        /// <summary>
        /// Aol Mirrored Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage aOLMirrored = new BitmapImage(new Uri("Images/Gateways/AIM_Mirrored.png", UriKind.Relative));
        /// <summary>
        /// Gets the a OL mirrored.
        /// </summary>
        /// <value>
        /// The a OL mirrored.
        /// </value>
        public static BitmapImage AOLMirrored
        {
            get
            {
                return IMImages.aOLMirrored;
            }
        }

        /// <summary>
        /// Icq Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage iCQ = new BitmapImage(new Uri("Images/Gateways/Icq-60.png", UriKind.Relative));
        /// <summary>
        /// Gets the i CQ.
        /// </summary>
        /// <value>
        /// The i CQ.
        /// </value>
        public static BitmapImage ICQ
        {
            get
            {
                return IMImages.iCQ;
            }
        }

        /// <summary>
        /// Icq Mirrored Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage iCQMirrored = new BitmapImage(new Uri("Images/Gateways/ICQ_Mirrored.png", UriKind.Relative));
        /// <summary>
        /// Gets the i CQ mirrored.
        /// </summary>
        /// <value>
        /// The i CQ mirrored.
        /// </value>
        public static BitmapImage ICQMirrored
        {
            get
            {
                return IMImages.iCQMirrored;
            }
        }

        /// <summary>
        /// Facebook Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage facebook = new BitmapImage(new Uri("Images/Gateways/Facebook-60.png", UriKind.Relative));
        /// <summary>
        /// Gets the facebook.
        /// </summary>
        /// <value>
        /// The facebook.
        /// </value>
        public static BitmapImage Facebook
        {
            get
            {
                return IMImages.facebook;
            }
        }

        /// <summary>
        /// Facebook Mirrored Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage facebookMirrored = new BitmapImage(new Uri("Images/Gateways/Facebook_Mirrored.png", UriKind.Relative));
        /// <summary>
        /// Gets the facebook mirrored.
        /// </summary>
        /// <value>
        /// The facebook mirrored.
        /// </value>
        public static BitmapImage FacebookMirrored
        {
            get
            {
                return IMImages.facebookMirrored;
            }
        }

        /// <summary>
        /// Twitter Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage twitter = new BitmapImage(new Uri("Images/Gateways/Twitter-60.png", UriKind.Relative));
        /// <summary>
        /// Gets the twitter.
        /// </summary>
        /// <value>
        /// The twitter.
        /// </value>
        public static BitmapImage Twitter
        {
            get
            {
                return IMImages.twitter;
            }
        }

        /// <summary>
        /// Twitter Mirrored Gateway List Item Image
        /// Size 36x36
        /// </summary>
        private static BitmapImage twitterMirrored = new BitmapImage(new Uri("Images/Gateways/Twitter_Mirrored.png", UriKind.Relative));
        /// <summary>
        /// Gets the twitter mirrored.
        /// </summary>
        /// <value>
        /// The twitter mirrored.
        /// </value>
        public static BitmapImage TwitterMirrored
        {
            get
            {
                return IMImages.twitterMirrored;
            }
        }
        #endregion

        #region Settings Tab
        #region Settings Gateway List Items
        /// <summary>
        /// Hotmail Gateway Setting item
        /// Size 48x48
        /// </summary>
        private static BitmapImage hotmailSettings = new BitmapImage(new Uri("Images/SettingsTab/Settings-MSN.png", UriKind.Relative));
        /// <summary>
        /// Gets the hotmail settings.
        /// </summary>
        /// <value>
        /// The hotmail settings.
        /// </value>
        public static BitmapImage HotmailSettings
        {
            get
            {
                return IMImages.hotmailSettings;
            }
        }

        /// <summary>
        /// Google Gateway Setting item
        /// Size 48x48
        /// </summary>
        private static BitmapImage googleSettings = new BitmapImage(new Uri("Images/SettingsTab/Settings-Google.png", UriKind.Relative));
        /// <summary>
        /// Gets the google settings.
        /// </summary>
        /// <value>
        /// The google settings.
        /// </value>
        public static BitmapImage GoogleSettings
        {
            get
            {
                return IMImages.googleSettings;
            }
        }

        /// <summary>
        /// Yahoo Gateway Setting item
        /// Size 48x48
        /// </summary>
        private static BitmapImage yahooSettings = new BitmapImage(new Uri("Images/SettingsTab/Settings-Yahoo.png", UriKind.Relative));
        /// <summary>
        /// Gets the yahoo settings.
        /// </summary>
        /// <value>
        /// The yahoo settings.
        /// </value>
        public static BitmapImage YahooSettings
        {
            get
            {
                return IMImages.yahooSettings;
            }
        }

        /// <summary>
        /// Skype Gateway Setting item
        /// Size 48x48
        /// </summary>
        private static BitmapImage skypeSettings = new BitmapImage(new Uri("Images/SettingsTab/Settings-Skype.png", UriKind.Relative));
        /// <summary>
        /// Gets the skype settings.
        /// </summary>
        /// <value>
        /// The skype settings.
        /// </value>
        public static BitmapImage SkypeSettings
        {
            get
            {
                return IMImages.skypeSettings;
            }
        }

        /// <summary>
        /// AOL Gateway Setting item
        /// Size 48x48
        /// </summary>
        private static BitmapImage aOLSettings = new BitmapImage(new Uri("Images/SettingsTab/Settings-AIM.png", UriKind.Relative));
        /// <summary>
        /// Gets the aol settings.
        /// </summary>
        /// <value>
        /// The aol settings.
        /// </value>
        public static BitmapImage AOLSettings
        {
            get
            {
                return IMImages.aOLSettings;
            }
        }

        /// <summary>
        /// ICQ Gateway Setting item
        /// Size 48x48
        /// </summary>
        private static BitmapImage iCQSettings = new BitmapImage(new Uri("Images/SettingsTab/Settings-ICQ.png", UriKind.Relative));
        /// <summary>
        /// Gets the ICQ settings.
        /// </summary>
        /// <value>
        /// The ICQ settings.
        /// </value>
        public static BitmapImage ICQSettings
        {
            get
            {
                return IMImages.iCQSettings;
            }
        }

        /// <summary>
        /// Facebook Gateway Setting item
        /// Size 48x48
        /// </summary>
        private static BitmapImage facebookSettings = new BitmapImage(new Uri("Images/SettingsTab/Settings-Facebook.png", UriKind.Relative));
        /// <summary>
        /// Gets the facebook settings.
        /// </summary>
        /// <value>
        /// The facebook settings.
        /// </value>
        public static BitmapImage FacebookSettings
        {
            get
            {
                return IMImages.facebookSettings;
            }
        }

        /// <summary>
        /// Twitter Gateway Setting item
        /// Size 48x48
        /// </summary>
        private static BitmapImage twitterSettings = new BitmapImage(new Uri("Images/SettingsTab/Settings-Twitter.png", UriKind.Relative));
        /// <summary>
        /// Gets the twitter settings.
        /// </summary>
        /// <value>
        /// The twitter settings.
        /// </value>
        public static BitmapImage TwitterSettings
        {
            get
            {
                return IMImages.twitterSettings;
            }
        }
        #endregion
        #endregion

        #region Gateway Status List Item Images

        #region Gateway Online/Offline/Busy/Away Status Images

        #region Facebook
        /// <summary>
        /// Facebook Online Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage facebookOnline = new BitmapImage(new Uri("Images/Gateways/Facebook/facebook_online.png", UriKind.Relative));
        /// <summary>
        /// Gets the facebook online.
        /// </summary>
        /// <value>
        /// The facebook online.
        /// </value>
        public static BitmapImage FacebookOnline
        {
            get
            {
                return IMImages.facebookOnline;
            }
        }

        /// <summary>
        /// Facebook Offline Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage facebookOffline = new BitmapImage(new Uri("Images/Gateways/Facebook/facebook_offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the facebook offline.
        /// </summary>
        /// <value>
        /// The facebook offline.
        /// </value>
        public static BitmapImage FacebookOffline
        {
            get
            {
                return IMImages.facebookOffline;
            }
        }

        /// <summary>
        /// Facebook Busy Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage facebookBusy = new BitmapImage(new Uri("Images/Gateways/Facebook/facebook_busy.png", UriKind.Relative));
        /// <summary>
        /// Gets the facebook busy.
        /// </summary>
        /// <value>
        /// The facebook busy.
        /// </value>
        public static BitmapImage FacebookBusy
        {
            get
            {
                return IMImages.facebookBusy;
            }
        }

        /// <summary>
        /// Facebook Away Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage facebookAway = new BitmapImage(new Uri("Images/Gateways/Facebook/facebook_away.png", UriKind.Relative));
        /// <summary>
        /// Gets the facebook away.
        /// </summary>
        /// <value>
        /// The facebook away.
        /// </value>
        public static BitmapImage FacebookAway
        {
            get
            {
                return IMImages.facebookAway;
            }
        }
        #endregion

        #region AIM
        /// <summary>
        /// AIM Online Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage aOLOnline = new BitmapImage(new Uri("Images/Gateways/AIM/aol_online.png", UriKind.Relative));
        /// <summary>
        /// Gets the aol online.
        /// </summary>
        /// <value>
        /// The aol online.
        /// </value>
        public static BitmapImage AOLOnline
        {
            get
            {
                return IMImages.aOLOnline;
            }
        }

        /// <summary>
        /// AIM Offline Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage aOLOffline = new BitmapImage(new Uri("Images/Gateways/AIM/aol_offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the aol offline.
        /// </summary>
        /// <value>
        /// The aol offline.
        /// </value>
        public static BitmapImage AOLOffline
        {
            get
            {
                return IMImages.aOLOffline;
            }
        }

        /// <summary>
        /// AIM Busy Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage aOLBusy = new BitmapImage(new Uri("Images/Gateways/AIM/aol_busy.png", UriKind.Relative));
        /// <summary>
        /// Gets the aol busy.
        /// </summary>
        /// <value>
        /// The aol busy.
        /// </value>
        public static BitmapImage AOLBusy
        {
            get
            {
                return IMImages.aOLBusy;
            }
        }

        /// <summary>
        /// AIM Away Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage aOLAway = new BitmapImage(new Uri("Images/Gateways/AIM/aol_away.png", UriKind.Relative));
        /// <summary>
        /// Gets the aol away.
        /// </summary>
        /// <value>
        /// The aol away.
        /// </value>
        public static BitmapImage AOLAway
        {
            get
            {
                return IMImages.aOLAway;
            }
        }
        #endregion

        #region ICQ
        /// <summary>
        /// ICQ Online Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage iCQOnline = new BitmapImage(new Uri("Images/Gateways/ICQ/icq_online.png", UriKind.Relative));
        /// <summary>
        /// Gets the i CQ online.
        /// </summary>
        /// <value>
        /// The i CQ online.
        /// </value>
        public static BitmapImage ICQOnline
        {
            get
            {
                return IMImages.iCQOnline;
            }
        }

        /// <summary>
        /// ICQ Offline Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage iCQOffline = new BitmapImage(new Uri("Images/Gateways/ICQ/icq_offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the i CQ offline.
        /// </summary>
        /// <value>
        /// The i CQ offline.
        /// </value>
        public static BitmapImage ICQOffline
        {
            get
            {
                return IMImages.iCQOffline;
            }
        }

        /// <summary>
        /// ICQ Busy Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage iCQBusy = new BitmapImage(new Uri("Images/Gateways/ICQ/icq_busy.png", UriKind.Relative));
        /// <summary>
        /// Gets the i CQ busy.
        /// </summary>
        /// <value>
        /// The i CQ busy.
        /// </value>
        public static BitmapImage ICQBusy
        {
            get
            {
                return IMImages.iCQBusy;
            }
        }

        /// <summary>
        /// ICQ Away Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage iCQAway = new BitmapImage(new Uri("Images/Gateways/ICQ/icq_away.png", UriKind.Relative));
        /// <summary>
        /// Gets the i CQ away.
        /// </summary>
        /// <value>
        /// The i CQ away.
        /// </value>
        public static BitmapImage ICQAway
        {
            get
            {
                return IMImages.iCQAway;
            }
        }
        #endregion

        #region MSN
        /// <summary>
        /// MSN Online Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage mSNOnline = new BitmapImage(new Uri("Images/Gateways/MSN/msn_online.png", UriKind.Relative));
        /// <summary>
        /// Gets the MSN online.
        /// </summary>
        /// <value>
        /// The MSN online.
        /// </value>
        public static BitmapImage MSNOnline
        {
            get
            {
                return IMImages.mSNOnline;
            }
        }

        /// <summary>
        /// MSN Offline Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage mSNOffline = new BitmapImage(new Uri("Images/Gateways/MSN/msn_offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the MSN offline.
        /// </summary>
        /// <value>
        /// The MSN offline.
        /// </value>
        public static BitmapImage MSNOffline
        {
            get
            {
                return IMImages.mSNOffline;
            }
        }

        /// <summary>
        /// MSN Busy Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage mSNBusy = new BitmapImage(new Uri("Images/Gateways/MSN/msn_busy.png", UriKind.Relative));
        /// <summary>
        /// Gets the MSN busy.
        /// </summary>
        /// <value>
        /// The MSN busy.
        /// </value>
        public static BitmapImage MSNBusy
        {
            get
            {
                return IMImages.mSNBusy;
            }
        }

        /// <summary>
        /// MSN Away Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage mSNAway = new BitmapImage(new Uri("Images/Gateways/MSN/msn_away.png", UriKind.Relative));
        /// <summary>
        /// Gets the MSN away.
        /// </summary>
        /// <value>
        /// The MSN away.
        /// </value>
        public static BitmapImage MSNAway
        {
            get
            {
                return IMImages.mSNAway;
            }
        }
        #endregion

        #region GTalk
        /// <summary>
        /// GTalk Online Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage gTalkOnline = new BitmapImage(new Uri("Images/Gateways/Google/gtalk_online.png", UriKind.Relative));
        /// <summary>
        /// Gets the G talk online.
        /// </summary>
        /// <value>
        /// The G talk online.
        /// </value>
        public static BitmapImage GTalkOnline
        {
            get
            {
                return IMImages.gTalkOnline;
            }
        }

        /// <summary>
        /// GTalk Offline Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage gTalkOffline = new BitmapImage(new Uri("Images/Gateways/Google/gtalk_offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the G talk offline.
        /// </summary>
        /// <value>
        /// The G talk offline.
        /// </value>
        public static BitmapImage GTalkOffline
        {
            get
            {
                return IMImages.gTalkOffline;
            }
        }

        /// <summary>
        /// GTalk Busy Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage gTalkBusy = new BitmapImage(new Uri("Images/Gateways/Google/gtalk_busy.png", UriKind.Relative));
        /// <summary>
        /// Gets the G talk busy.
        /// </summary>
        /// <value>
        /// The G talk busy.
        /// </value>
        public static BitmapImage GTalkBusy
        {
            get
            {
                return IMImages.gTalkBusy;
            }
        }

        /// <summary>
        /// GTalk Away Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage gTalkAway = new BitmapImage(new Uri("Images/Gateways/Google/gtalk_away.png", UriKind.Relative));
        /// <summary>
        /// Gets the G talk away.
        /// </summary>
        /// <value>
        /// The G talk away.
        /// </value>
        public static BitmapImage GTalkAway
        {
            get
            {
                return IMImages.gTalkAway;
            }
        }
        #endregion

        #region Yahoo
        /// <summary>
        /// Yahoo Online Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage yahooOnline = new BitmapImage(new Uri("Images/Gateways/Yahoo/yahoo_online.png", UriKind.Relative));
        /// <summary>
        /// Gets the yahoo online.
        /// </summary>
        /// <value>
        /// The yahoo online.
        /// </value>
        public static BitmapImage YahooOnline
        {
            get
            {
                return IMImages.yahooOnline;
            }
        }

        /// <summary>
        /// Yahoo Offline Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage yahooOffline = new BitmapImage(new Uri("Images/Gateways/Yahoo/yahoo_offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the yahoo offline.
        /// </summary>
        /// <value>
        /// The yahoo offline.
        /// </value>
        public static BitmapImage YahooOffline
        {
            get
            {
                return IMImages.yahooOffline;
            }
        }

        /// <summary>
        /// Yahoo Busy Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage yahooBusy = new BitmapImage(new Uri("Images/Gateways/Yahoo/yahoo_busy.png", UriKind.Relative));
        /// <summary>
        /// Gets the yahoo busy.
        /// </summary>
        /// <value>
        /// The yahoo busy.
        /// </value>
        public static BitmapImage YahooBusy
        {
            get
            {
                return IMImages.yahooBusy;
            }
        }

        /// <summary>
        /// Yahoo Away Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage yahooAway = new BitmapImage(new Uri("Images/Gateways/Yahoo/yahoo_away.png", UriKind.Relative));
        /// <summary>
        /// Gets the yahoo away.
        /// </summary>
        /// <value>
        /// The yahoo away.
        /// </value>
        public static BitmapImage YahooAway
        {
            get
            {
                return IMImages.yahooAway;
            }
        }
        #endregion

        #region Skype
        /// <summary>
        /// Skype Online Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage skypeOnline = new BitmapImage(new Uri("Images/Gateways/Skype/skype_online.png", UriKind.Relative));
        /// <summary>
        /// Gets the skype online.
        /// </summary>
        /// <value>
        /// The skype online.
        /// </value>
        public static BitmapImage SkypeOnline
        {
            get
            {
                return IMImages.skypeOnline;
            }
        }

        /// <summary>
        /// Skype Offline Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage skypeOffline = new BitmapImage(new Uri("Images/Gateways/Skype/skype_offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the skype offline.
        /// </summary>
        /// <value>
        /// The skype offline.
        /// </value>
        public static BitmapImage SkypeOffline
        {
            get
            {
                return IMImages.skypeOffline;
            }
        }

        /// <summary>
        /// Skype Busy Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage skypeBusy = new BitmapImage(new Uri("Images/Gateways/Skype/skype_busy.png", UriKind.Relative));
        /// <summary>
        /// Gets the skype busy.
        /// </summary>
        /// <value>
        /// The skype busy.
        /// </value>
        public static BitmapImage SkypeBusy
        {
            get
            {
                return IMImages.skypeBusy;
            }
        }

        /// <summary>
        /// Skype Away Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage skypeAway = new BitmapImage(new Uri("Images/Gateways/Skype/skype_away.png", UriKind.Relative));
        /// <summary>
        /// Gets the skype away.
        /// </summary>
        /// <value>
        /// The skype away.
        /// </value>
        public static BitmapImage SkypeAway
        {
            get
            {
                return IMImages.skypeAway;
            }
        }
        #endregion

        #region Zenbenex
        /// <summary>
        /// Zenbenex Online Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage zenbenexOnline = new BitmapImage(new Uri("Images/Gateways/Zenbenex/zenbenex_online.png", UriKind.Relative));
        /// <summary>
        /// Gets the zenbenex online.
        /// </summary>
        /// <value>
        /// The zenbenex online.
        /// </value>
        public static BitmapImage ZenbenexOnline
        {
            get
            {
                return IMImages.zenbenexOnline;
            }
        }

        /// <summary>
        /// Zenbenex Offline Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage zenbenexOffline = new BitmapImage(new Uri("Images/Gateways/Zenbenex/zenbenex_offline.png", UriKind.Relative));
        /// <summary>
        /// Gets the zenbenex offline.
        /// </summary>
        /// <value>
        /// The zenbenex offline.
        /// </value>
        public static BitmapImage ZenbenexOffline
        {
            get
            {
                return IMImages.zenbenexOffline;
            }
        }

        /// <summary>
        /// Zenbenex Busy Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage zenbenexBusy = new BitmapImage(new Uri("Images/Gateways/Zenbenex/zenbenex_busy.png", UriKind.Relative));
        /// <summary>
        /// Gets the zenbenex busy.
        /// </summary>
        /// <value>
        /// The zenbenex busy.
        /// </value>
        public static BitmapImage ZenbenexBusy
        {
            get
            {
                return IMImages.zenbenexBusy;
            }
        }

        /// <summary>
        /// Zenbenex Away Status Image
        /// Size 16x16
        /// </summary>
        private static BitmapImage zenbenexAway = new BitmapImage(new Uri("Images/Gateways/Zenbenex/zenbenex_away.png", UriKind.Relative));
        /// <summary>
        /// Gets the zenbenex away.
        /// </summary>
        /// <value>
        /// The zenbenex away.
        /// </value>
        public static BitmapImage ZenbenexAway
        {
            get
            {
                return IMImages.zenbenexAway;
            }
        }
        #endregion

        #endregion

        #endregion

        #region Sub Tab Item Images

        #region Dialer

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Dial Pad
        /// Size 16x16
        /// </summary>
        private static BitmapImage dialPadSubTabNormal = new BitmapImage(new Uri("Images/TabItems/Dialer/DialPadN.png", UriKind.Relative));
        /// <summary>
        /// Gets the dial pad sub tab normal.
        /// </summary>
        /// <value>
        /// The dial pad sub tab normal.
        /// </value>
        public static BitmapImage DialPadSubTabNormal
        {
            get
            {
                return IMImages.dialPadSubTabNormal;
            }
        }
        
        /// <summary>
        /// Sub Tab Item Selected State - Dial Pad
        /// Size 16x16
        /// </summary>
        private static BitmapImage dialPadSubTabSelected = new BitmapImage(new Uri("Images/TabItems/Dialer/DialPad.png", UriKind.Relative));
        /// <summary>
        /// Gets the dial pad sub tab selected.
        /// </summary>
        /// <value>
        /// The dial pad sub tab selected.
        /// </value>
        public static BitmapImage DialPadSubTabSelected
        {
            get
            {
                return IMImages.dialPadSubTabSelected;
            }
        }
        
        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - CallHistory
        /// Size 15x15
        /// </summary>
        private static BitmapImage callHistorySubTabNormal = new BitmapImage(new Uri("Images/TabItems/Dialer/CallHistoryN.png", UriKind.Relative));
        /// <summary>
        /// Gets the call history sub tab normal.
        /// </summary>
        /// <value>
        /// The call history sub tab normal.
        /// </value>
        public static BitmapImage CallHistorySubTabNormal
        {
            get
            {
                return IMImages.callHistorySubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - CallHistory
        /// Size 15x15
        /// </summary>
        private static BitmapImage callHistorySubTabSelected = new BitmapImage(new Uri("Images/TabItems/Dialer/CallHistory.png", UriKind.Relative));
        /// <summary>
        /// Gets the call history sub tab selected.
        /// </summary>
        /// <value>
        /// The call history sub tab selected.
        /// </value>
        public static BitmapImage CallHistorySubTabSelected
        {
            get
            {
                return IMImages.callHistorySubTabSelected;
            }
        }

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Dialer ContactList
        /// Size 16x16
        /// </summary>
        private static BitmapImage dialerContactListSubTabNormal = new BitmapImage(new Uri("Images/TabItems/Dialer/DialerContactsN.png", UriKind.Relative));
        /// <summary>
        /// Gets the dialer contact list sub tab normal.
        /// </summary>
        /// <value>
        /// The dialer contact list sub tab normal.
        /// </value>
        public static BitmapImage DialerContactListSubTabNormal
        {
            get
            {
                return IMImages.dialerContactListSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - Dialer ContactList
        /// Size 16x16
        /// </summary>
        private static BitmapImage dialerContactListSubTabSelected = new BitmapImage(new Uri("Images/TabItems/Dialer/DialerContacts.png", UriKind.Relative));
        /// <summary>
        /// Gets the dialer contact list sub tab selected.
        /// </summary>
        /// <value>
        /// The dialer contact list sub tab selected.
        /// </value>
        public static BitmapImage DialerContactListSubTabSelected
        {
            get
            {
                return IMImages.dialerContactListSubTabSelected;
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - General
        /// Size 16x16
        /// </summary>
        private static BitmapImage generalSettingsSubTabNormal = new BitmapImage(new Uri("Images/TabItems/Settings/GeneralSettingN.png", UriKind.Relative));
        /// <summary>
        /// Gets the general settings sub tab normal.
        /// </summary>
        /// <value>
        /// The general settings sub tab normal.
        /// </value>
        public static BitmapImage GeneralSettingsSubTabNormal
        {
            get
            {
                return IMImages.generalSettingsSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - General
        /// Size 16x16
        /// </summary>
        private static BitmapImage generalSettingsSubTabSelected = new BitmapImage(new Uri("Images/TabItems/Settings/GeneralSettings.png", UriKind.Relative));
        /// <summary>
        /// Gets the general settings sub tab selected.
        /// </summary>
        /// <value>
        /// The general settings sub tab selected.
        /// </value>
        public static BitmapImage GeneralSettingsSubTabSelected
        {
            get
            {
                return IMImages.generalSettingsSubTabSelected;
            }
        }

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - IM
        /// Size 16x16
        /// </summary>
        private static BitmapImage iMSettingsSubTabNormal = new BitmapImage(new Uri("Images/TabItems/Settings/IMSettingN.png", UriKind.Relative));
        /// <summary>
        /// Gets the IM settings sub tab normal.
        /// </summary>
        /// <value>
        /// The IM settings sub tab normal.
        /// </value>
        public static BitmapImage IMSettingsSubTabNormal
        {
            get
            {
                return IMImages.iMSettingsSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - IM
        /// Size 16x16
        /// </summary>
        private static BitmapImage iMSettingsSubTabSelected = new BitmapImage(new Uri("Images/TabItems/Settings/IMSettings.png", UriKind.Relative));
        /// <summary>
        /// Gets the IM settings sub tab selected.
        /// </summary>
        /// <value>
        /// The IM settings sub tab selected.
        /// </value>
        public static BitmapImage IMSettingsSubTabSelected
        {
            get
            {
                return IMImages.iMSettingsSubTabSelected;
            }
        }

        #endregion

        #region Twitter

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Post Tweet
        /// Size 16x16
        /// </summary>
        private static BitmapImage postTweetSubTabNormal = new BitmapImage(new Uri("Images/TabItems/Twitter/TwitterNewPostN.png", UriKind.Relative));
        /// <summary>
        /// Gets the post tweet sub tab normal.
        /// </summary>
        /// <value>
        /// The post tweet sub tab normal.
        /// </value>
        public static BitmapImage PostTweetSubTabNormal
        {
            get
            {
                return IMImages.postTweetSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - Post Tweet
        /// Size 16x16
        /// </summary>
        private static BitmapImage postTweetSubTabSelected = new BitmapImage(new Uri("Images/TabItems/Twitter/TwitterNewPost.png", UriKind.Relative));
        /// <summary>
        /// Gets the post tweet sub tab selected.
        /// </summary>
        /// <value>
        /// The post tweet sub tab selected.
        /// </value>
        public static BitmapImage PostTweetSubTabSelected
        {
            get
            {
                return IMImages.postTweetSubTabSelected;
            }
        }

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Timelines
        /// Size 16x16
        /// </summary>
        private static BitmapImage timelinesSubTabNormal = new BitmapImage(new Uri("Images/TabItems/Twitter/TwitterTimelineN.png", UriKind.Relative));
        /// <summary>
        /// Gets the timelines sub tab normal.
        /// </summary>
        /// <value>
        /// The timelines sub tab normal.
        /// </value>
        public static BitmapImage TimelinesSubTabNormal
        {
            get
            {
                return IMImages.timelinesSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - Timelines
        /// Size 16x16
        /// </summary>
        private static BitmapImage timelinesSubTabSelected = new BitmapImage(new Uri("Images/TabItems/Twitter/TwitterTimeline.png", UriKind.Relative));
        /// <summary>
        /// Gets the timelines sub tab selected.
        /// </summary>
        /// <value>
        /// The timelines sub tab selected.
        /// </value>
        public static BitmapImage TimelinesSubTabSelected
        {
            get
            {
                return IMImages.timelinesSubTabSelected;
            }
        }

        #endregion

        #region IM

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Add Contact
        /// Size 16x16
        /// </summary>
        private static BitmapImage addContactSubTabNormal = new BitmapImage(new Uri("Images/TabItems/IM/AddContactsN.png", UriKind.Relative));
        /// <summary>
        /// Gets the add contact sub tab normal.
        /// </summary>
        /// <value>
        /// The add contact sub tab normal.
        /// </value>
        public static BitmapImage AddContactSubTabNormal
        {
            get
            {
                return IMImages.addContactSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - Add Contact
        /// Size 16x16
        /// </summary>
        private static BitmapImage addContactSubTabSelected = new BitmapImage(new Uri("Images/TabItems/IM/AddContacts.png", UriKind.Relative));
        /// <summary>
        /// Gets the add contact sub tab selected.
        /// </summary>
        /// <value>
        /// The add contact sub tab selected.
        /// </value>
        public static BitmapImage AddContactSubTabSelected
        {
            get
            {
                return IMImages.addContactSubTabSelected;
            }
        }

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - IM Contacts
        /// Size 16x16
        /// </summary>
        private static BitmapImage iMContactsSubTabNormal = new BitmapImage(new Uri("Images/TabItems/IM/IMContactsN.png", UriKind.Relative));
        /// <summary>
        /// Gets the IM contacts sub tab normal.
        /// </summary>
        /// <value>
        /// The IM contacts sub tab normal.
        /// </value>
        public static BitmapImage IMContactsSubTabNormal
        {
            get
            {
                return IMImages.iMContactsSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - IM Contacts
        /// Size 16x16
        /// </summary>
        private static BitmapImage iMContactsSubTabSelected = new BitmapImage(new Uri("Images/TabItems/IM/IMContacts.png", UriKind.Relative));
        /// <summary>
        /// Gets the IM contacts sub tab selected.
        /// </summary>
        /// <value>
        /// The IM contacts sub tab selected.
        /// </value>
        public static BitmapImage IMContactsSubTabSelected
        {
            get
            {
                return IMImages.iMContactsSubTabSelected;
            }
        }

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Chat Session
        /// Size 16x16
        /// </summary>
        private static BitmapImage chatSessionSubTabNormal = new BitmapImage(new Uri("Images/TabItems/IM/ChatSessionN.png", UriKind.Relative));
        /// <summary>
        /// Gets the chat session sub tab normal.
        /// </summary>
        /// <value>
        /// The chat session sub tab normal.
        /// </value>
        public static BitmapImage ChatSessionSubTabNormal
        {
            get
            {
                return IMImages.chatSessionSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - Chat Session
        /// Size 16x16
        /// </summary>
        private static BitmapImage chatSessionSubTabSelected = new BitmapImage(new Uri("Images/TabItems/IM/ChatSession.png", UriKind.Relative));
        /// <summary>
        /// Gets the chat session sub tab selected.
        /// </summary>
        /// <value>
        /// The chat session sub tab selected.
        /// </value>
        public static BitmapImage ChatSessionSubTabSelected
        {
            get
            {
                return IMImages.chatSessionSubTabSelected;
            }
        }

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Chat
        /// Size 16x16
        /// </summary>
        private static BitmapImage chatSubTabNormal = new BitmapImage(new Uri("Images/TabItems/IM/ChatN.png", UriKind.Relative));
        /// <summary>
        /// Gets the chat sub tab normal.
        /// </summary>
        /// <value>
        /// The chat sub tab normal.
        /// </value>
        public static BitmapImage ChatSubTabNormal
        {
            get
            {
                return IMImages.chatSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - Chat
        /// Size 16x16
        /// </summary>
        private static BitmapImage chatSubTabSelected = new BitmapImage(new Uri("Images/TabItems/IM/Chat.png", UriKind.Relative));
        /// <summary>
        /// Gets the chat sub tab selected.
        /// </summary>
        /// <value>
        /// The chat sub tab selected.
        /// </value>
        public static BitmapImage ChatSubTabSelected
        {
            get
            {
                return IMImages.chatSubTabSelected;
            }
        }

        #endregion

        #region SMS

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Send SMS
        /// Size 16x16
        /// </summary>
        private static BitmapImage sendSMSSubTabNormal = new BitmapImage(new Uri("Images/TabItems/SMS/SMSN.png", UriKind.Relative));
        /// <summary>
        /// Gets the send SMS sub tab normal.
        /// </summary>
        /// <value>
        /// The send SMS sub tab normal.
        /// </value>
        public static BitmapImage SendSMSSubTabNormal
        {
            get
            {
                return IMImages.sendSMSSubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - Send SMS
        /// Size 16x16
        /// </summary>
        private static BitmapImage sendSMSSubTabSelected = new BitmapImage(new Uri("Images/TabItems/SMS/SMS.png", UriKind.Relative));
        /// <summary>
        /// Gets the send SMS sub tab selected.
        /// </summary>
        /// <value>
        /// The send SMS sub tab selected.
        /// </value>
        public static BitmapImage SendSMSSubTabSelected
        {
            get
            {
                return IMImages.sendSMSSubTabSelected;
            }
        }

        /// <summary>
        /// Sub Tab Item Normal State (Not Selected) - Sms History
        /// Size 16x16
        /// </summary>
        private static BitmapImage sMSHistorySubTabNormal = new BitmapImage(new Uri("Images/TabItems/SMS/SMSHistoryN.png", UriKind.Relative));
        /// <summary>
        /// Gets the SMS history sub tab normal.
        /// </summary>
        /// <value>
        /// The SMS history sub tab normal.
        /// </value>
        public static BitmapImage SMSHistorySubTabNormal
        {
            get
            {
                return IMImages.sMSHistorySubTabNormal;
            }
        }

        /// <summary>
        /// Sub Tab Item Selected State - Sms History
        /// Size 16x16
        /// </summary>
        private static BitmapImage sMSHistorySubTabSelected = new BitmapImage(new Uri("Images/TabItems/SMS/SMSHistory.png", UriKind.Relative));
        /// <summary>
        /// Gets the SMS history sub tab selected.
        /// </summary>
        /// <value>
        /// The SMS history sub tab selected.
        /// </value>
        public static BitmapImage SMSHistorySubTabSelected
        {
            get
            {
                return IMImages.sMSHistorySubTabSelected;
            }
        }

        #endregion

        #endregion

        #region Dialpad Buttons

        /// <summary>
        /// End Call White Icon
        /// Size 32x32
        /// </summary>
        private static BitmapImage endCallWhite = new BitmapImage(new Uri("Images/CallIncoming/EndCall - W - 32x32.png", UriKind.Relative));
        /// <summary>
        /// Gets the end call white.
        /// </summary>
        /// <value>
        /// The end call white.
        /// </value>
        public static BitmapImage EndCallWhite
        {
            get
            {
                return IMImages.endCallWhite;
            }
        }

        /// <summary>
        /// Make Call White Icon
        /// Size 32x32
        /// </summary>
        private static BitmapImage makeCallWhite = new BitmapImage(new Uri("Images/CallIncoming/MakeCall - W - 32x32.png", UriKind.Relative));
        /// <summary>
        /// Gets the make call white.
        /// </summary>
        /// <value>
        /// The make call white.
        /// </value>
        public static BitmapImage MakeCallWhite
        {
            get
            {
                return IMImages.makeCallWhite;
            }
        }

        #endregion

        #region Generic Button Images

        /// <summary>
        /// List Button Left Image
        /// </summary>
        private static BitmapImage listButtonLeft_Normal = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_left.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button left_ normal.
        /// </summary>
        /// <value>
        /// The list button left_ normal.
        /// </value>
        public static BitmapImage ListButtonLeft_Normal
        {
            get
            {
                return IMImages.listButtonLeft_Normal;
            }
        }

        /// <summary>
        /// List Button Left Hover Image
        /// </summary>
        private static BitmapImage listButtonLeft_Hover = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_left_hover.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button left_ hover.
        /// </summary>
        /// <value>
        /// The list button left_ hover.
        /// </value>
        public static BitmapImage ListButtonLeft_Hover
        {
            get
            {
                return IMImages.listButtonLeft_Hover;
            }
        }

        /// <summary>
        /// List Button Left Clicked Image
        /// </summary>
        private static BitmapImage listButtonLeft_Clicked = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_left_press.png", UriKind.Relative));
        
        /// <summary>
        /// Gets the list button left_ clicked.
        /// </summary>
        /// <value>
        /// The list button left_ clicked.
        /// </value>
        public static BitmapImage ListButtonLeft_Clicked
        {
            get
            {
                return IMImages.listButtonLeft_Clicked;
            }
        }

        /// <summary>
        /// List Button Center Image
        /// </summary>
        private static BitmapImage listButtonCenter_Normal = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_mid.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button center_ normal.
        /// </summary>
        /// <value>
        /// The list button center_ normal.
        /// </value>
        public static BitmapImage ListButtonCenter_Normal
        {
            get
            {
                return IMImages.listButtonCenter_Normal;
            }
        }

        /// <summary>
        /// List Button Center Hover Image
        /// </summary>
        private static BitmapImage listButtonCenter_Hover = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_mid_hover.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button center_ hover.
        /// </summary>
        /// <value>
        /// The list button center_ hover.
        /// </value>
        public static BitmapImage ListButtonCenter_Hover
        {
            get
            {
                return IMImages.listButtonCenter_Hover;
            }
        }

        /// <summary>
        /// List Button Center Clicked Image
        /// </summary>
        private static BitmapImage listButtonCenter_Clicked = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_mid_press.png", UriKind.Relative));

        /// <summary>
        /// Gets the list button center_ clicked.
        /// </summary>
        /// <value>
        /// The list button center_ clicked.
        /// </value>
        public static BitmapImage ListButtonCenter_Clicked
        {
            get
            {
                return IMImages.listButtonCenter_Clicked;
            }
        }

        /// <summary>
        /// List Button Right Image
        /// </summary>
        private static BitmapImage listButtonRight_Normal = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_right.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button right_ normal.
        /// </summary>
        /// <value>
        /// The list button right_ normal.
        /// </value>
        public static BitmapImage ListButtonRight_Normal
        {
            get
            {
                return IMImages.listButtonRight_Normal;
            }
        }

        /// <summary>
        /// List Button Right Hover Image
        /// </summary>
        private static BitmapImage listButtonRight_Hover = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_right_hover.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button right_ hover.
        /// </summary>
        /// <value>
        /// The list button right_ hover.
        /// </value>
        public static BitmapImage ListButtonRight_Hover
        {
            get
            {
                return IMImages.listButtonRight_Hover;
            }
        }

        /// <summary>
        /// List Button Right Clicked Image
        /// </summary>
        private static BitmapImage listButtonRight_Clicked = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_right_press.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button right_ clicked.
        /// </summary>
        /// <value>
        /// The list button right_ clicked.
        /// </value>
        public static BitmapImage ListButtonRight_Clicked
        {
            get
            {
                return IMImages.listButtonRight_Clicked;
            }
        }

        /// <summary>
        /// List Button Individual Image
        /// </summary>
        private static BitmapImage listButtonIndividual_Normal = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_single.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button individual_ normal.
        /// </summary>
        /// <value>
        /// The list button individual_ normal.
        /// </value>
        public static BitmapImage ListButtonIndividual_Normal
        {
            get
            {
                return IMImages.listButtonIndividual_Normal;
            }
        }

        /// <summary>
        /// List Button Individual Hover Image
        /// </summary>
        private static BitmapImage listButtonIndividual_Hover = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_single_hover.png", UriKind.Relative));
        /// <summary>
        /// Gets the list button individual_ hover.
        /// </summary>
        /// <value>
        /// The list button individual_ hover.
        /// </value>
        public static BitmapImage ListButtonIndividual_Hover
        {
            get
            {
                return IMImages.listButtonIndividual_Hover;
            }
        }

        /// <summary>
        /// List Button Individual Clicked Image
        /// </summary>
        private static BitmapImage listButtonIndividual_Clicked = new BitmapImage(new Uri("Images/Actions/Buttons/listbutton_single_press.png", UriKind.Relative));

        /// <summary>
        /// Gets the list button individual_ clicked.
        /// </summary>
        /// <value>
        /// The list button individual_ clicked.
        /// </value>
        public static BitmapImage ListButtonIndividual_Clicked
        {
            get
            {
                return IMImages.listButtonIndividual_Clicked;
            }
        }

        #endregion

        /// <summary>
        /// Gets the status image.
        /// </summary>
        /// <param name="gateway">The gateway.</param>
        /// <param name="status">The status.</param>
        /// <returns>Bitmap Image</returns>
        public static BitmapImage GetStatusImage(GatewayType gateway, Status status)
        {
            // Picks the presence badge for a network and a status. It never returns null, because
            // every path ends in a return of a static image. Statuses other than Online, Offline,
            // Away and Busy get the network's list logo instead of a badge. The same happens for
            // any gateway value not listed here, which falls back to the Zenbenex logo.
            switch (gateway)
            {
                #region Windows Live Gateway
                // Windows Live uses the MSN badges and the Hotmail logo. No Windows Live or Live
                // file names appear in this class.
                case GatewayType.WindowsLive:
                    // The four statuses handled here are the same for every gateway below. A
                    // status added to the Status enum lands in the default branch for every
                    // network until a case is added to each inner switch.
                    switch (status)
                    {
                        case Status.Online:
                            return IMImages.MSNOnline;
                        case Status.Offline:
                            return IMImages.MSNOffline;
                        case Status.Away:
                            return IMImages.MSNAway;
                        case Status.Busy:
                            return IMImages.MSNBusy;
                        // This fallback is the 36x36 gateway list logo, not a 16x16 status badge.
                        // A template sized for the badge will show it at a different scale.
                        default:
                            // Hotmail is the non-mirrored logo. HotmailMirrored is never returned
                            // by this method.
                            return IMImages.Hotmail;
                    }
                #endregion
                #region Google Gateway
                // Google uses the GTalk badges, which are loaded from the Images/Gateways/Google
                // folder.
                case GatewayType.Google:
                    switch (status)
                    {
                        case Status.Online:
                            return IMImages.GTalkOnline;
                        case Status.Offline:
                            return IMImages.GTalkOffline;
                        case Status.Away:
                            return IMImages.GTalkAway;
                        case Status.Busy:
                            return IMImages.GTalkBusy;
                        // This fallback is the 36x36 Google list logo, not a 16x16 badge.
                        default:
                            return IMImages.Google;
                    }
                #endregion
                #region Yahoo Gateway
                case GatewayType.Yahoo:
                    switch (status)
                    {
                        case Status.Online:
                            return IMImages.YahooOnline;
                        case Status.Offline:
                            return IMImages.YahooOffline;
                        case Status.Away:
                            return IMImages.YahooAway;
                        case Status.Busy:
                            return IMImages.YahooBusy;
                        default:
                            return IMImages.Yahoo;
                    }
                #endregion
                #region Skype Gateway
                // The call-incoming image for this gateway is a separate image and is not returned
                // by this method.
                case GatewayType.Skype:
                    switch (status)
                    {
                        case Status.Online:
                            return IMImages.SkypeOnline;
                        case Status.Offline:
                            return IMImages.SkypeOffline;
                        case Status.Away:
                            return IMImages.SkypeAway;
                        case Status.Busy:
                            return IMImages.SkypeBusy;
                        default:
                            return IMImages.Skype;
                    }
                #endregion
                #region AIM Gateway
                // AIM maps to the images named AOL. Both spellings refer to the same gateway.
                case GatewayType.AIM:
                    switch (status)
                    {
                        case Status.Online:
                            return IMImages.AOLOnline;
                        case Status.Offline:
                            return IMImages.AOLOffline;
                        case Status.Away:
                            return IMImages.AOLAway;
                        case Status.Busy:
                            return IMImages.AOLBusy;
                        default:
                            // This fallback is the 36x36 list logo loaded from Aim-60.png.
                            return IMImages.AOL;
                    }
                #endregion
                #region Icq Gateway
                // This is Icq in the enum and ICQ in the image names.
                case GatewayType.Icq:
                    switch (status)
                    {
                        case Status.Online:
                            return IMImages.ICQOnline;
                        case Status.Offline:
                            return IMImages.ICQOffline;
                        case Status.Away:
                            return IMImages.ICQAway;
                        case Status.Busy:
                            return IMImages.ICQBusy;
                        default:
                            return IMImages.ICQ;
                    }
                #endregion
                #region Facebook Gateway
                case GatewayType.Facebook:
                    switch (status)
                    {
                        case Status.Online:
                            return IMImages.FacebookOnline;
                        case Status.Offline:
                            return IMImages.FacebookOffline;
                        case Status.Away:
                            return IMImages.FacebookAway;
                        case Status.Busy:
                            return IMImages.FacebookBusy;
                        default:
                            return IMImages.Facebook;
                    }
                #endregion
                #region Zenbenex Gateway
                // GatewayType.None is treated as the client's own Zenbenex network, not as "no
                // network". Callers that pass None to mean "unknown" still get an Zenbenex badge.
                case GatewayType.None:
                    switch (status)
                    {
                        case Status.Online:
                            return IMImages.ZenbenexOnline;
                        case Status.Offline:
                            return IMImages.ZenbenexOffline;
                        case Status.Away:
                            return IMImages.ZenbenexAway;
                        case Status.Busy:
                            return IMImages.ZenbenexBusy;
                        default:
                            // An unknown status on the Zenbenex network returns the Zenbenex logo,
                            // the same image the outer default returns.
                            return IMImages.Zenbenex;
                    }
                    #endregion
                // This covers gateway values not listed above, including Twitter if the enum has
                // it. It gives the Zenbenex logo, so a network with no case here looks like Zenbenex
                // in the list.
                default:
                    return IMImages.Zenbenex;
            }
        }

    }
}
