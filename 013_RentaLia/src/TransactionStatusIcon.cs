/*
 * Turns a three-state transaction result into one of three images: setting TransactionStatus picks
 * NeutralIcon for null, SuccessIcon for true and FailureIcon for false, and stores it in the Icon
 * dependency property that views can bind to. The three image properties are plain properties and
 * need to be set before the status changes, because Icon is only recomputed when TransactionStatus
 * changes.
 */
using System.Windows;

namespace RentaLia
{
    public class TransactionStatusIcon : DependencyObject
    {
        public bool? TransactionStatus
        {
            get
            {
                return (bool?)GetValue(TransactionStatusProperty);
            }
            set
            {
                SetValue(TransactionStatusProperty, value);
            }
        }
        /// <summary>
        /// The default is null, and WPF does not call the change callback for the default value, so
        /// Icon stays null rather than NeutralIcon until a status is first set to true or false.
        /// </summary>
        public static readonly DependencyProperty TransactionStatusProperty
          = DependencyProperty.Register("TransactionStatus",
                                        typeof(bool?),
                                        typeof(TransactionStatusIcon),
                                        new PropertyMetadata(null, PropertyChangedCallback));
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue unboxes as a nullable bool, so a null status gives an empty nullable and
            // selects the neutral image.
            var transactionStatus = e.NewValue as bool?;
            var transactionStatusIcon = dependencyObject as TransactionStatusIcon;
            if (transactionStatusIcon != null)
            {
                if (!transactionStatus.HasValue)
                {
                    transactionStatusIcon.Icon = transactionStatusIcon.NeutralIcon;
                }
                else if (transactionStatus.Value)
                {
                    transactionStatusIcon.Icon = transactionStatusIcon.SuccessIcon;
                }
                else
                {
                    transactionStatusIcon.Icon = transactionStatusIcon.FailureIcon;
                }
            }
        }
        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                return (System.Windows.Media.ImageSource)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }
        public static readonly DependencyProperty IconProperty
          = DependencyProperty.Register("Icon",
                                        typeof(System.Windows.Media.ImageSource),
                                        typeof(TransactionStatusIcon),
                                        new PropertyMetadata(null));

        public System.Windows.Media.ImageSource SuccessIcon { get; set; }
        public System.Windows.Media.ImageSource NeutralIcon { get; set; }
        public System.Windows.Media.ImageSource FailureIcon { get; set; }
    }
}
