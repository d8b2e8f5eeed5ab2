/*
 * Supplies fixed sample values for the XAML designer across eight view-model interfaces, so one
 * instance can back several dialog views at design time. Most getters return constants and most
 * setters discard their input, so bindings cannot change what the designer shows. TransactionType
 * is the only settable auto-property. Commands are either no-ops or null, and Dispose releases
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using Microsoft.Expression.Interactivity.Core;

namespace RentaLia.DesignHelpers
{
    public class DesignBritetecDialogViewModel : ICvvResponseDialogViewModel, IBritetecDialogViewModel, IDebitCreditSelectionViewModel,
        IBatchDetailInfoViewModel, IAlertMessageViewModel, IDialogMessageViewModel, IUpdateExpirationDateDialogViewModel,
        IUpdatePaymentNameDialogViewModel
    {
        public void Dispose()
        {
        }

        /// <summary>
        /// Neither event is raised anywhere in this class, so listeners never receive close or
        /// activate requests from it.
        /// </summary>
        public event CloseScreen CloseScreen;
        public event ActivateWindow ActivateWindow;

        public bool InTestMode { get => true; set { } }
        /// <summary>
        /// Stays null, because nothing in the class assigns it.
        /// </summary>
        public bool? DialogResult { get; private set; }

        public string Icon => "Images\\Choice_Icon.png";

        public string Title { get => "Test Dialog"; set { } }

        public bool IsWarning => false;

        /// <summary>
        /// Each read builds a new control, so every binding evaluation gets its own instance.
        /// </summary>
        public object ContentControl => new MessageControl();

        public string VersionInfo =>
            @"5.1 Build-3.110-DLL5.1.1.0   CID: XXX-XXX-XXX-XXX   Proc: MIVONO.NET   Device: PAX MT30   C:\MivoNo\EIServer\";

        public string ProgressButtonLabel => "OK";

        /// <summary>
        /// Each read returns a new command that does nothing. The action and regress buttons get
        /// null commands instead.
        /// </summary>
        public ICommand ProgressButtonCommand => new ActionCommand(() => {});

        public string ActionButtonLabel => "Action";

        public ICommand ActionButtonCommand => null;

        public string RegressButtonLabel => "Regress";

        public ICommand RegressButtonCommand => null;

        public string DialogOptionInfo => null;

        public string AvsResponseCode { get => "Y"; set { } }

        public string AvsResponseMessage { get => "Match of Address and 5-Digit ZIP Code."; set { } }

        public string CvvResponseCode { get => "P"; set { } }

        public string CvvResponseMessage { get => "Not Processed"; set { } }

        public void SetDialogType(DialogType type)
        {
        }

        public TransactionType TransactionType { get; set; }

        /// <summary>
        /// Both selection commands stay null, because nothing in the class assigns them.
        /// </summary>
        public ICommand SelectDebitCommand { get; private set; }

        public ICommand SelectCreditCommand { get; private set; }

        public string CreditMessage => "Batch Number: 178664-1";

        public int Credits => 8;

        public decimal CreditSettled => 256.4m;

        /// <summary>
        /// Null submitted totals and gift count show how views handle missing nullable amounts,
        /// unlike the zero-valued debit fields.
        /// </summary>
        public decimal? CreditSubmitted => null;

        public string DebitMessage => null;

        public int Debits => 0;

        public decimal DebitSettled => 0.00m;

        public decimal? DebitSubmitted => null;

        public int? Gifts => null;

        public decimal? GiftsSubmitted => null;

        public string Message
        {
            get => "Approval Codes Should only be obtained from your processor. If you need the dfjkdfdffddjkljkldfjfd fdsjsdf dfsjlksdf dffdsjfdsjlfsdj fsdjlk fdsj fsd ljkfsdjl sdfksdfjl k";
            set { }
        }


        public string Message2 { get => String.Empty; set { } }
        /// <summary>
        /// A default SolidColorBrush has a transparent colour, so Message2 would be invisible even
        /// if it held text.
        /// </summary>
        public SolidColorBrush Message2Color { get => new SolidColorBrush(); set { } }


        /// <summary>
        /// Each read creates a new view with its own design-time customer view model.
        /// </summary>
        public IView ContextControl => new CustomerInfoView(new DesignCustomerInfoViewModel());

        public string ExpirationDate { get => "5454"; set { } }

        public string UpdatedName { get => "Guy Test"; set { } }

        public string PaymentName { get => "VISA ***4016"; set { } }
    }
}
