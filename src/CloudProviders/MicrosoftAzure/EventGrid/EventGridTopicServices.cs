/*
 * Publishes Event Grid events to one topic through a publisher client built once, with key
 * credentials, from either configuration settings or explicit values. Single events are wrapped in
 * a one-item list, so every send goes through the same batch call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure;
using Azure.Messaging.EventGrid;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.EventGrid
{
    public class EventGridTopicServices: IEventGridTopicServices
    {
        private readonly EventGridPublisherClient _client;
       
        /// <summary>
        /// The last two arguments are configuration key names, not values; with the defaults the
        /// endpoint is read from "EventGrid:Topic:Endpoint". A missing endpoint setting makes the
        /// Uri constructor throw here, at construction time.
        /// </summary>
        public EventGridTopicServices(IConfiguration configuration,
            string connectionEndpointConfig = "EventGrid:Topic:Endpoint",
            string connectionKeyConfig = "EventGrid:Topic:Key")
        {
            string connectionEndpoint = configuration[connectionEndpointConfig];
            string connectionKey = configuration[connectionKeyConfig];
            _client = new EventGridPublisherClient(new Uri(connectionEndpoint), new AzureKeyCredential(connectionKey));
        }

        public EventGridTopicServices(string connectionEndpoint, string connectionKey)
        {
            _client = new EventGridPublisherClient(new Uri(connectionEndpoint), new AzureKeyCredential(connectionKey));
        }

        public async Task SendMessages(IEnumerable<EventGridEvent> eventDataList)
        {
            await _client.SendEventsAsync(eventDataList);
        }
        
        public async Task SendMessage(EventGridEvent eventData)
        {
            await this.SendMessages(new List<EventGridEvent>{eventData});
        }


    }
}
