/*
 * Declares publishing of Event Grid events, either one at a time or as a sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure.Messaging.EventGrid;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.EventGrid
{
    public interface IEventGridTopicServices
    {
        Task SendMessages(IEnumerable<EventGridEvent> eventDataList);
        Task SendMessage(EventGridEvent eventData);
    }
}
