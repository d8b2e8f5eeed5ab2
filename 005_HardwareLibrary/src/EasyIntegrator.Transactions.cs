using System;

namespace HardwareLibrary
{
    // The hub's transaction commands (gateway requests and the signature after a transaction) come
    // with the transaction work; until then they refuse to run.
    public partial class EasyIntegrator
    {
        public void PrepareCcRequest(string transType)
        {
            throw new NotImplementedException("EasyIntegrator.PrepareCcRequest: the transaction commands are not in this build yet.");
        }

        public string GetXmlRequest(string transType)
        {
            throw new NotImplementedException("EasyIntegrator.GetXmlRequest: the transaction commands are not in this build yet.");
        }

        public bool GetSignatureAfterTransaction(ref bool isProcessing)
        {
            throw new NotImplementedException("EasyIntegrator.GetSignatureAfterTransaction: the transaction commands are not in this build yet.");
        }
    }
}
