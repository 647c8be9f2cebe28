/*
 * Shows one row of a WPF contact list, either as a group header (label, icon, count) or as a
 * contact row (name, personal message, picture, status icon, action buttons). Property setters
 * write straight into the named XAML elements. Header text is rebuilt only by UpdateHeaderView,
 * which the Grouping setter calls, so the count, status and gateway must be set before Grouping is
 * assigned or before an explicit UpdateHeaderView call. Hovering or clicking a contact row calls
 * Expand, which picks the action buttons to show from status, gateway and call state and then sets
 * each button's edge style by its position. Clicks and expansion are reported to the owner through
 * events that pass this item, and the two CompareWith methods give the ordering for the two
 * grouping modes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using WelleNo.Common.Services.Messenger;

namespace WelleNo
{
    /// <summary>
    /// Contact item in list.
    /// </summary>
    public partial class ContactListItem : UserControl
    {
        #region Delegates and Events
        /// <summary>
        /// Inside this class the nested delegate named Action hides System.Action, so every use of
        /// Action here means this one-argument delegate that takes the item raising the event.
        /// </summary>
        public delegate void Action(ContactListItem me);
        public event Action OnStartChat;
        public event Action OnMakeCall;
        public event Action OnRemoveContact;
        public event Action OnSendSMS;

        public delegate void ItemExpanded(ContactListItem me);
        /// <summary>
        /// Raised at the end of every Expand call, including repeated calls from mouse enter while
        /// the row is already expanded.
        /// </summary>
        public event ItemExpanded OnItemExpanded;
        #endregion Delegates and Events

        #region Fields
        /// <summary>
        /// Set by Expand and cleared by Collapse. The left-button handler reads it to avoid
        /// re-expanding, but the mouse-enter handler does not.
        /// </summary>
        public bool IAmExpanded;
        private bool isHeader = false;
        /// <summary>
        /// Only read by UpdateHeaderView, so changing it has no visible effect until the header
        /// view is refreshed.
        /// </summary>
        private int contactsCountForHeader = 0;
        /// <summary>
        /// Defaults to status grouping, so a header built without setting Grouping labels itself by
        /// Online or Offline.
        /// </summary>
        private IxleLio.Configuration.GlobalConfiguration.ContactsGrouping grouping = IxleLio.Configuration.GlobalConfiguration.ContactsGrouping.Status;
        private string _contactId;
        private string filterText = string.Empty;
        private string contactName = string.Empty;
        /// <summary>
        /// Both gateway and _Status start at values that UpdateHeaderView and Expand handle, so a
        /// freshly built item has a defined header and button set.
        /// </summary>
        private Xmpp.GatewayType gateway = Xmpp.GatewayType.None;
        private Xmpp.Status _Status = Xmpp.Status.Offline;
        /// <summary>
        /// Looked up once in the constructor by resource key and replayed by the mouse enter and
        /// leave handlers.
        /// </summary>
        private System.Windows.Media.Animation.Storyboard SBMouseOver;
        private System.Windows.Media.Animation.Storyboard SBMouseOut;
        #endregion Fields

        #region Properties
        public bool IsHeaderItem
        {
            get { return isHeader; }
            // A header shows only headerGrid. A contact row shows contactGrid and the rectItem
            // overlay, which Expand hides and Collapse shows again.
            set
            {
                isHeader = value;
                if (isHeader)
                {
                    this.contactGrid.Visibility = Visibility.Collapsed;
                    this.rectItem.Visibility = Visibility.Collapsed;
                    this.headerGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    this.contactGrid.Visibility = Visibility.Visible;
                    this.rectItem.Visibility = Visibility.Visible;
                    this.headerGrid.Visibility = Visibility.Collapsed;
                }
            }
        }
        public int ContactsCountForHeader
        {
            get { return contactsCountForHeader; }
            // Setting the count does not refresh the label. Call UpdateHeaderView or assign
            // Grouping afterwards.
            set
            {
                contactsCountForHeader = value;
            }
        }
        public IxleLio.Configuration.GlobalConfiguration.ContactsGrouping Grouping
        {
            get
            {
                return grouping;
            }
            set
            {
                grouping = value;

                UpdateHeaderView();
            }
        }
        /// <summary>
        /// Builds the label as a group name followed by the count in parentheses. For example, a
        /// count of 12 under status grouping with status Online gives "Online (12)". Only the
        /// Online and Offline statuses and the listed gateway values are matched. Any other status
        /// or gateway leaves the label and icon as they were.
        /// </summary>
        public void UpdateHeaderView()
        {
            switch (grouping)
            {
                case IxleLio.Configuration.GlobalConfiguration.ContactsGrouping.Status:
                    switch (_Status)
                    {
                        case Xmpp.Status.Online:
                            this.lblHeader.Content = "Online (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.Online;
                            break;
                        case Xmpp.Status.Offline:
                            this.lblHeader.Content = "Offline (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.Offline;
                            break;
                    }
                    break;

                case IxleLio.Configuration.GlobalConfiguration.ContactsGrouping.Gateways:
                    switch (gateway)
                    {
                        case Xmpp.GatewayType.None:
                            // The no-gateway group takes its name from the command-line settings
                            // instead of a fixed string.
                            this.lblHeader.Content = CommandLine.GetInstance().CompanyName + " (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.Zenbenex;
                            break;
                        case Xmpp.GatewayType.WindowsLive:
                            this.lblHeader.Content = "Windows Live (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.Hotmail;
                            break;
                        case Xmpp.GatewayType.Google:
                            this.lblHeader.Content = "Google (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.Google;
                            break;
                        case Xmpp.GatewayType.Yahoo:
                            this.lblHeader.Content = "Yahoo (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.Yahoo;
                            break;
                        case Xmpp.GatewayType.Skype:
                            this.lblHeader.Content = "Skype (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.Skype;
                            break;
                        case Xmpp.GatewayType.AIM:
                            this.lblHeader.Content = "AOL (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.AOL;
                            break;
                        case Xmpp.GatewayType.Icq:
                            this.lblHeader.Content = "ICQ (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.ICQ;
                            break;
                        case Xmpp.GatewayType.Facebook:
                            this.lblHeader.Content = "Facebook (" + contactsCountForHeader.ToString() + ")";
                            this.imgHeader.Source = IMImages.Facebook;
                            break;
                    }
                    break;
            }
        }
        public string ContactId
        {
            get { return _contactId; }
            set { _contactId = value; }
        }
        public string FilterText
        {
            get { return filterText; }
            set { filterText = value; }
        }
        public string ContactName
        {
            get { return contactName; }
            set
            {
                contactName = value;

                // Names over 55 characters are cut to their first 55 and followed by three dots. A
                // 60-character name is shown as 58 characters, while the property still returns
                // the full name.
                if (contactName.Length > 55)
                    this.lblContactName.Content = contactName.Substring(0, 55) + "...";
                else
                    this.lblContactName.Content = contactName;
            }
        }
        public string ContactMessage
        {
            get
            {
                // The null checks on the named elements let these accessors run before the XAML
                // elements exist. The getter then returns null and the setter does nothing.
                if (this.lblPersonalMessage != null)
                    return lblPersonalMessage.Text;
                else
                    return null;
            }
            set
            {
                if (this.lblPersonalMessage != null)
                {
                    // Messages over 30 characters are cut to 30 plus three dots. Unlike
                    // ContactName, the getter returns this shortened text, not the original value.
                    if (value.Length > 30)
                        lblPersonalMessage.Text = value.Substring(0, 30) + "...";
                    else
                        lblPersonalMessage.Text = value;
                }
            }
        }
        public ImageSource ContactImage
        {
            get
            {
                if (imgContact != null)
                    return imgContact.Source;
                else
                    return null;
            }
            set
            {
                if (this.imgContact != null)
                    this.imgContact.Source = value;
            }
        }
        public Xmpp.GatewayType Gateway
        {
            get
            {
                return gateway;
            }
            set
            {
                gateway = value;
                // The status icon depends on both gateway and status, so the Gateway and Status
                // setters each recompute it from both fields, and the order in which they are set
                // does not change the final image.
                this.imgGateway.Source = IMImages.GetStatusImage(gateway, _Status);
            }
        }
        public Xmpp.Status Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
                this.imgGateway.Source = IMImages.GetStatusImage(gateway, _Status);
            }
        }
        #endregion Properties

        #region Constructor
        public ContactListItem()
        {
            // InitializeComponent must run first, because the resource lookups and button setup
            // below use elements and resources defined in XAML.
            this.InitializeComponent();

            SBMouseOver = (System.Windows.Media.Animation.Storyboard)this.TryFindResource("SBMouseOver");
            SBMouseOut = (System.Windows.Media.Animation.Storyboard)this.TryFindResource("SBMouseOut");

            // Each button gets its image here and its click wired to a private handler, which
            // re-raises the click as one of this item's public events.
            this.btnCall.ButtonImage = IMImages.MakeCall;
            this.btnChat.ButtonImage = IMImages.Chat;
            this.btnSendSMS.ButtonImage = IMImages.SendSMS;
            this.btnRemove.ButtonImage = IMImages.Remove;

            this.btnCall.OnClick += btnCall_OnClick;
            this.btnChat.OnClick += btnChat_OnClick;
            this.btnSendSMS.OnClick += btnSendSMS_OnClick;
            this.btnRemove.OnClick += btnRemove_OnClick;
        }
        #endregion Constructor        

        /// <summary>
        /// Orders by gateway value, then by online versus offline, then by case-insensitive name.
        /// Every result has the sign of comparing the argument against this item. For example, if
        /// this item's gateway value is 3 and the argument's is 1, the result is -1. A null
        /// argument compares as equal.
        /// </summary>
        public int CompareWith_ForGateways(ContactListItem item)
        {
            if (item == null)
                return 0;

            // Every status other than Offline maps to 0, so all non-offline statuses count as one
            // group for ordering.
            int thisStatusInt = Status == Xmpp.Status.Offline ? 1 : 0;
            int itemStatusInt = item.Status == Xmpp.Status.Offline ? 1 : 0;

            if (item.Gateway < Gateway)
                return -1;
            else if (item.Gateway > Gateway)
                return 1;
            else if (itemStatusInt < thisStatusInt)
                return -1;
            else if (itemStatusInt > thisStatusInt)
                return 1;
            else if (item.ContactName.ToLower().CompareTo(this.ContactName.ToLower()) < 0)
                return -1;
            else if (item.ContactName.ToLower().CompareTo(this.ContactName.ToLower()) > 0)
                return 1;
            else
                return 0;
        }
        /// <summary>
        /// Uses the same keys as CompareWith_ForGateways with the first two swapped: online versus
        /// offline comes first, then gateway, then name. For example, this item Offline and the
        /// argument Online gives 1 against 0, so the result is -1.
        /// </summary>
        public int CompareWith_ForStatus(ContactListItem item)
        {
            if (item == null)
                return 0;

            int thisStatusInt = Status == Xmpp.Status.Offline ? 1 : 0;
            int itemStatusInt = item.Status == Xmpp.Status.Offline ? 1 : 0;
            
            if (itemStatusInt < thisStatusInt)
                return -1;
            else if (itemStatusInt > thisStatusInt)
                return 1;
            else if (item.Gateway < Gateway)
                return -1;
            else if (item.Gateway > Gateway)
                return 1;
            else if (item.ContactName.ToLower().CompareTo(this.ContactName.ToLower()) < 0)
                return -1;
            else if (item.ContactName.ToLower().CompareTo(this.ContactName.ToLower()) > 0)
                return 1;
            else
                return 0;
        }
        /// <summary>
        /// Each click handler raises its event only when a handler is attached, passing this item
        /// so one listener can serve every row.
        /// </summary>
        void btnSendSMS_OnClick()
        {
            if (OnSendSMS != null)
                OnSendSMS(this);
        }
        void btnRemove_OnClick()
        {
            if (OnRemoveContact != null)
                OnRemoveContact(this);
        }
        void btnChat_OnClick()
        {
            if (OnStartChat != null)
                OnStartChat(this);
        }
        void btnCall_OnClick()
        {
            if (OnMakeCall != null)
                OnMakeCall(this);
        }

        /// <summary>
        /// Hides the overlay rectangle, decides which action buttons are shown, then sets their
        /// edge styles, so the visibility steps must come before UpdateActionButtonTypes. The
        /// contact id is parsed up front because the call rule compares its login with the current
        /// user name.
        /// </summary>
        public void Expand()
        {
            Xmpp.XmppId contactJidObj = new Xmpp.XmppId(this._contactId);

            rectItem.Visibility = Visibility.Collapsed;

            // The call button needs all of the following: the contact is not offline, the dialer
            // service is registered to SIP, no call is active, the contact has no gateway, and the
            // contact's login differs from the current user name. Every other path collapses it.
            if (_Status != Xmpp.Status.Offline)
            {
                // check that call button should be visible?
                if (WebDialerServices.GetInstance().RegisteredToSIP)
                {
                    if (!WebDialerServices.GetInstance().IsSomeCallActive)
                    {                        
                        if (this.gateway == Xmpp.GatewayType.None)
                        {
                            if (contactJidObj.Login != CommandLine.GetInstance().UserName)
                            {
                                btnCall.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnCall.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            btnCall.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        btnCall.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    btnCall.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                btnCall.Visibility = Visibility.Collapsed;
            }

            // SMS is offered only to contacts with no gateway, whatever their status.
            if (this.gateway == Xmpp.GatewayType.None)
            {
                this.btnSendSMS.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnSendSMS.Visibility = Visibility.Collapsed;
            }

            // Chat needs only a non-offline status.
            if (this._Status != Xmpp.Status.Offline)
            {
                btnChat.Visibility = Visibility.Visible;
            }
            else
            {
                btnChat.Visibility = Visibility.Collapsed;
            }

            // Remove is hidden for this one gateway value and shown for all others.
            if (gateway == Xmpp.GatewayType.Facebook)
            {
                btnRemove.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnRemove.Visibility = Visibility.Visible;
            }
            
            this.UpdateActionButtonTypes();

            // The flag is set and the event raised after the buttons are ready, so a listener sees
            // the final layout.
            IAmExpanded = true;
            if (OnItemExpanded != null)
                OnItemExpanded(this);
        }
        /// <summary>
        /// Gives the first visible button, in the order call, SMS, chat, remove, the Left style,
        /// middle ones Center and the last Right. A lone visible button gets Individual. For
        /// example, with only call and chat visible, call becomes Left and chat is set to Center
        /// and then overwritten to Right. When no button is visible, no type is changed.
        /// </summary>
        void UpdateActionButtonTypes()
        {
            if (btnCall.Visibility == Visibility.Visible)
            {
                // call is visible, set its type to left
                btnCall.Type = ImageButton.ButtonType.Left;

                if (btnSendSMS.Visibility == Visibility.Visible)
                {
                    btnSendSMS.Type = ImageButton.ButtonType.Center;

                    if (btnChat.Visibility == Visibility.Visible)
                    {
                        // Chat is first set to Center and changed to Right below only when remove
                        // is hidden, so the order of these two assignments matters.
                        btnChat.Type = ImageButton.ButtonType.Center;

                        if (btnRemove.Visibility == Visibility.Visible)
                            btnRemove.Type = ImageButton.ButtonType.Right;
                        else
                            btnChat.Type = ImageButton.ButtonType.Right;                        
                    }
                    else
                    {
                        if (btnRemove.Visibility == Visibility.Visible)
                            btnRemove.Type = ImageButton.ButtonType.Right;
                        else
                            btnSendSMS.Type = ImageButton.ButtonType.Right;
                    }
                }
                else
                {
                    if (btnChat.Visibility == Visibility.Visible)
                    {
                        btnChat.Type = ImageButton.ButtonType.Center;

                        if (btnRemove.Visibility == Visibility.Visible)
                            btnRemove.Type = ImageButton.ButtonType.Right;
                        else
                            btnChat.Type = ImageButton.ButtonType.Right;
                    }
                    else
                    {
                        if (btnRemove.Visibility == Visibility.Visible)
                            btnRemove.Type = ImageButton.ButtonType.Right;
                        else
                            btnCall.Type = ImageButton.ButtonType.Individual;
                    }
                }
            }
            else
            {
                if (btnSendSMS.Visibility == Visibility.Visible)
                {
                    btnSendSMS.Type = ImageButton.ButtonType.Left;

                    if (btnChat.Visibility == Visibility.Visible)
                    {
                        btnChat.Type = ImageButton.ButtonType.Center;

                        if (btnRemove.Visibility == Visibility.Visible)
                            btnRemove.Type = ImageButton.ButtonType.Right;
                        else
                            btnChat.Type = ImageButton.ButtonType.Right;
                    }
                    else
                    {
                        if (btnRemove.Visibility == Visibility.Visible)
                            btnRemove.Type = ImageButton.ButtonType.Right;
                        else
                            btnSendSMS.Type = ImageButton.ButtonType.Individual;
                    }
                }
                else
                {
                    if (btnChat.Visibility == Visibility.Visible)
                    {
                        // chat is visible, set its type to left
                        btnChat.Type = ImageButton.ButtonType.Left;

                        if (btnRemove.Visibility == Visibility.Visible)
                            btnRemove.Type = ImageButton.ButtonType.Right;
                        else
                            btnChat.Type = ImageButton.ButtonType.Individual;
                    }
                    else
                    {
                        // Remove is the only possible visible button here. When it is hidden too,
                        // all four keep their previous types.
                        if (btnRemove.Visibility == Visibility.Visible)
                            btnRemove.Type = ImageButton.ButtonType.Individual;
                    }
                }
            }
        }
        /// <summary>
        /// Only the flag and the overlay are restored. Button visibilities and types are left as
        /// Expand set them and are recomputed on the next Expand.
        /// </summary>
        public void Collapse()
        {
            IAmExpanded = false;
            rectItem.Visibility = Visibility.Visible;
        }

        private void Rectangle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The IAmExpanded check keeps a click on an already expanded row from recomputing
            // buttons and raising OnItemExpanded again.
            if (!IAmExpanded)
                this.Expand();
        }
        private void Rectangle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double click on a contact that is not offline starts a chat through the same path
            // as the chat button, which raises OnStartChat.
            if (e.ClickCount == 2)
            {
                if (_Status != Xmpp.Status.Offline)
                {
                    this.btnChat_OnClick();
                }
            }
        }
        private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Header rows never expand or animate.
            if (IsHeaderItem)
                return;

            // Expand runs on every mouse enter without checking IAmExpanded, so each hover
            // re-evaluates call availability and raises OnItemExpanded.
            this.Expand();
            SBMouseOver.Begin();
        }
        private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsHeaderItem)
                return;

            // Leaving only plays the mouse-out animation. It does not call Collapse, so the row
            // stays expanded until something else collapses it.
            SBMouseOut.Begin();
        }
    }
}
