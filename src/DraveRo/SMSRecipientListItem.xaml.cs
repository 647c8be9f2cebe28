using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DraveRo
{
    public partial class SMSRecipientListItem : UserControl
    {
        /// <summary>
        /// Both properties default to an empty string, and the change callbacks fire only on a
        /// change, so the labels start with whatever the XAML gives them.
        /// </summary>
        public SMSRecipientListItem()
        {
            InitializeComponent();
        }
        #region ContactNameBindableText

        #region BindableProperty
        /// <summary>
        ///		DependencyProperty that is the backing store of BindableText.
        /// </summary>
        public static readonly DependencyProperty ContactNameBindableTextProperty = DependencyProperty.Register(
            "ContactName",
            typeof(string),
            typeof(SMSRecipientListItem),
            new FrameworkPropertyMetadata(
                string.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                OnContactNameChanged,
                CoerceContactNameText));

        /// <summary>
        ///		Gets and sets BindableText.
        /// </summary>
        public string ContactName
        {
            get
            {
                // Always read through the dependency property so bound and locally set values are
                // seen alike.
                return (string)GetValue(ContactNameBindableTextProperty);
            }

            set
            {
                SetValue(ContactNameBindableTextProperty, value);
            }
        }

        #endregion

        #region Business Logic
        /// <summary>
        /// Called when BindableTextProperty is changed on "d."  Don't
        /// worry about the typecast here--it will always be of the
        /// correct type.
        /// </summary>
        /// <param name="d">Dependency object on which the proeprty was set.</param>
        /// <param name="e">Information about the changed event.</param>
        private static void OnContactNameChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered only on this type.
            SMSRecipientListItem item = (SMSRecipientListItem)d;
            // The label shows the value after coercion; a null set here leaves the label empty.
            item.lblName.Content = e.NewValue;
        }

        /// <summary>
        ///     Fixes up the value of BindableText when it needs to be coerced.
        /// </summary>
        /// <param name="d">Dependency object on which the proeprty was set.</param>
        /// <param name="value">Uncoerced value.</param>
        /// <returns>The value that is acceptible for BindableText.</returns>
        private static object CoerceContactNameText(DependencyObject d, object value)
        {
            // Passes every value through unchanged, null included, so null is never replaced by
            // the empty-string default.
            return value;
        }
        #endregion

        #endregion

        #region ContactNumberBindableText

        #region BindableProperty
        /// <summary>
        ///		DependencyProperty that is the backing store of BindableText.
        /// </summary>
        public static readonly DependencyProperty ContactNumberBindableTextProperty = DependencyProperty.Register(
            "ContactNumber",
            typeof(string),
            typeof(SMSRecipientListItem),
            new FrameworkPropertyMetadata(
                string.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                OnContactNumberChanged,
                CoerceContactNumberText));

        /// <summary>
        ///		Gets and sets BindableText.
        /// </summary>
        public string ContactNumber
        {
            get
            {
                // Mirrors ContactName; both properties share the same default, flags and callback
                // pattern.
                return (string)GetValue(ContactNumberBindableTextProperty);
            }

            set
            {
                SetValue(ContactNumberBindableTextProperty, value);
            }
        }

        #endregion

        #region Business Logic
        /// <summary>
        /// Called when BindableTextProperty is changed on "d."  Don't
        /// worry about the typecast here--it will always be of the
        /// correct type.
        /// </summary>
        /// <param name="d">Dependency object on which the proeprty was set.</param>
        /// <param name="e">Information about the changed event.</param>
        private static void OnContactNumberChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Safe cast for the same reason as in OnContactNameChanged.
            SMSRecipientListItem item = (SMSRecipientListItem)d;
            // The number is shown as given, with no formatting or validation.
            item.lblNumber.Content = e.NewValue;
        }

        /// <summary>
        ///     Fixes up the value of BindableText when it needs to be coerced.
        /// </summary>
        /// <param name="d">Dependency object on which the proeprty was set.</param>
        /// <param name="value">Uncoerced value.</param>
        /// <returns>The value that is acceptible for BindableText.</returns>
        private static object CoerceContactNumberText(DependencyObject d, object value)
        {
            // Identity coercion: empty, null and duplicate numbers all reach the label unchanged.
            return value;
        }
        #endregion
        #endregion
    }
}
