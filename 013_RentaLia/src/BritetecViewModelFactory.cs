/*
 * Chooses the screen view model for the current transaction by switching on the transaction type
 * string held in the injected integrator's TransFields. It then resolves the matching interface
 * from the IOC container. Several type strings map to one view model, and an unrecognized type
 * yields null, so callers must check the result before using it.
 */
using ZalraVex.Interface;
using RentaLia.Interfaces;
using IOC;

namespace RentaLia
{
    public class BritetecViewModelFactory : IBritetecViewModelFactory
    {

        private readonly IEasyIntegrator _easyIntegrator;

        public BritetecViewModelFactory(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        public IBritetecScreenViewModel GetViewModel()
        {
            // Matching is exact and case-sensitive; for example "creditsale" or a null TransType
            // reaches default and returns null.
            switch (_easyIntegrator.TransFields.TransType)
            {
                // These five stacked labels share one result: every credit transaction and a plain
                // Void open the card screen.
                case "CreditSale":
                case "CreditReturn":
                case "Void":
                case "CreditForce":
                case "CreditAuth":
                    return Kernel.Container.GetInstance<ICardScreenViewModel>();

                case "DebitSale":
                    return Kernel.Container.GetInstance<IDebitSaleViewModel>();

                case "DebitReturn":
                    return Kernel.Container.GetInstance<IDebitReturnViewModel>();

                case "GiftRedeem":
                    return Kernel.Container.GetInstance<IGiftRedeemViewModel>();

                case "GiftAddValue":
                    return Kernel.Container.GetInstance<IGiftAddValueViewModel>();

                case "GiftBalance":
                    return Kernel.Container.GetInstance<IGiftBalanceViewModel>();

                case "GiftRedeemMax":
                    return Kernel.Container.GetInstance<ViewModels.IGiftRedeemMaxViewModel>();

                case "GiftVoid":
                    return Kernel.Container.GetInstance<IGiftVoidViewModel>();

                case "ShowSignature":
                    return Kernel.Container.GetInstance<IShowSignatureViewModel>();

                case "RequestSignature":
                    return Kernel.Container.GetInstance<IGetSignatureViewModel>();

                case "ACHSale":
                    return Kernel.Container.GetInstance<IAchSaleViewModel>();

                case "ACHReturn":
                    return Kernel.Container.GetInstance<IAchReturnViewModel>();

                case "CreditSaveCard":
                    return Kernel.Container.GetInstance<ICreditSaveCardViewModel>();

                // Updating payments and adding a check or credit payment all use the same payments
                // view model.
                case "UpdatePayments":
                case "AddCheckPayment":
                case "AddCreditPayment":
                    return Kernel.Container.GetInstance<IUpdatePaymentsViewModel>();
                // Null means no screen exists for this type.
                default:
                    return null;
            }
        }
    }
}
