/*
 * Fetches Exchange calendar entries over the EWS SOAP endpoint for one mailbox and time window,
 * using a username and password. GetCalendarItems builds and owns the WCF client, and
 * FindCalendarItemType builds the FindItem request and unpacks the reply. The client is closed
 * after a successful call and aborted after any failure, so no channel is left open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var uri = new Uri("https://outlook.office365.com/EWS/Exchange.svc");
            // Transport mode means TLS protects the connection, and HTTP Basic credentials are
            // sent inside it. The client credentials set below must match this Basic credential
            // type.
            var basicHttpBinding = new BasicHttpBinding
            {
                Security =
                {
                    Mode = BasicHttpSecurityMode.Transport,
                    Transport =
                    {
                        ClientCredentialType = HttpClientCredentialType.Basic
                    }
                }
            };

            var endpointAddress = new EndpointAddress(uri);
            var client = new ExchangeServicePortTypeClient(basicHttpBinding, endpointAddress);

            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;

            // The service returns at most 2048 items from a view. When the window holds more, only
            // that many come back.
            var calendarViewType = new CalendarViewType
            {
                StartDate = from,
                EndDate = to,
                MaxEntriesReturned = 2048,
                MaxEntriesReturnedSpecified = true
            };

            // Close is called only on success. On failure Abort tears the channel down without the
            // graceful close that a faulted channel would reject, and then the original exception
            // is rethrown.
            try
            {
                var calendarItems = FindCalendarItemType(client, calendarViewType);
                client.Close();
                return calendarItems;
            }
            catch
            {
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// Searches only the calendar folder itself (shallow traversal), returns all item
        /// properties, and uses the given calendar view as the paging and window limit.
        /// </summary>
        private static IEnumerable<CalendarItemType> FindCalendarItemType(ExchangeServicePortTypeClient client, CalendarViewType calendarView)
        {
            var issueFindCalendar = new FindItemType();
            issueFindCalendar.Traversal = ItemQueryTraversalType.Shallow;
            var itemResponseShape = new ItemResponseShapeType
            {
                BaseShape = DefaultShapeNamesType.AllProperties
            };
            issueFindCalendar.ItemShape = itemResponseShape;
            // ParentFolderIds is typed as a base folder-id array, so the element is cast back to
            // set the distinguished calendar id.
            issueFindCalendar.ParentFolderIds = new[] { new DistinguishedFolderIdType() };
            ((DistinguishedFolderIdType)issueFindCalendar.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
            issueFindCalendar.Item = calendarView;

            // The null arguments leave the optional SOAP headers unset. Only the time precision,
            // Seconds, is given.
            var findItemResponse = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, issueFindCalendar));

            // Only the first response message is checked, since the request names a single folder.
            var responseClass = findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseClass;
            var isSuccess = responseClass == ResponseClassType.Success;

            if (!isSuccess)
            {
                throw new Exception(string.Format("FindPeople failed with error code: {0} and message text: {1}", findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseCode, findItemResponse.FindItemResponse1.ResponseMessages.Items[0].MessageText));
            }
            var findResult = (FindItemResponseMessageType)findItemResponse.FindItemResponse1.ResponseMessages.Items[0];
            var itemsListType = (ArrayOfRealItemsType)findResult.RootFolder.Item;

            // A window with no entries yields an empty array, never null. Cast throws if an entry
            // is not a calendar item.
            return itemsListType.Items != null ? itemsListType.Items.Cast<CalendarItemType>() : new CalendarItemType[0];
        }
    }
}
