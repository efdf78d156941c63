/*
 * Contract to check whether an error log can be sent, and to send it with a user message.
 */
using System.Threading.Tasks;

namespace Elnono.MobileAzureManager.Core.Services
{
    public interface IErrorLogSendService
    {
        Task<bool> CanSendLog();
        Task SendLog(string userMessage);
    }
}
