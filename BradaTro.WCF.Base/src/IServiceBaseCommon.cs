using System.ServiceModel;

namespace BradaTro.WCF.Base
{
    /// <summary>
    /// Operations every hosted service answers besides its own contract.
    /// </summary>
    [ServiceContract]
    public interface IServiceBaseCommon
    {
        [OperationContract]
        void Alive();
    }
}
