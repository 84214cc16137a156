using System.ServiceModel;
using BradaTro.ArchiveAssistant.Elements;

namespace BradaTro.ArchiveAssistant.Base
{
    /// <summary>
    /// Contract of the archive assistant status service: per-user status kept by the server.
    /// </summary>
    [ServiceContract]
    public interface IStatus
    {
        [OperationContract]
        bool Save(User user);

        [OperationContract]
        UserStatus Load();

        [OperationContract]
        bool Remove(string userGuid);
    }
}
