// The part of the Exchange Web Services reference that the legacy calendar lookup calls: the
// FindItem operation on a calendar view, with EWS's SOAP namespaces, on WCF's client.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    /// <summary>
    /// Every contract below is tagged with one of these two XML namespaces: Messages for operation
    /// and response elements, Types for shared data types. An element in the wrong namespace does
    /// not match what the server sends or expects.
    /// </summary>
    internal static class EwsNamespaces
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [ServiceContract(Namespace = EwsNamespaces.Messages, ConfigurationName = "Exchange365WS.ExchangeServicePortType")]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// Action sets the SOAP action sent with FindItem, and ReplyAction "*" accepts a reply with
        /// any action. XmlSerializerFormat makes WCF use XmlSerializer, so the Xml* attributes on
        /// the types below decide the wire format, and SupportFaults lets SOAP faults be read as
        /// faults.
        /// </summary>
        [OperationContract(Action = EwsNamespaces.Messages + "/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        FindItemResponse FindItem(FindItemRequest request);
    }

    /// <summary>
    /// Each call is forwarded to the channel that ClientBase builds from the binding and address
    /// given to the constructor, so no endpoint configuration is read.
    /// </summary>
    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    /// <summary>
    /// IsWrapped = false puts the FindItem element straight into the SOAP body, and each header
    /// field goes out as its own SOAP header in the types namespace.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public ExchangeImpersonationType ExchangeImpersonation;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public SerializedSecurityContextType SerializedSecurityContext;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public MailboxCultureType MailboxCulture;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public RequestServerVersion RequestServerVersion;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public DateTimePrecisionType DateTimePrecision;

        [MessageHeader(Namespace = EwsNamespaces.Types)]
        public TimeZoneContextType TimeZoneContext;

        [MessageBodyMember(Namespace = EwsNamespaces.Messages, Order = 0)]
        public FindItemType FindItem;

        public FindItemRequest(ExchangeImpersonationType exchangeImpersonation, SerializedSecurityContextType serializedSecurityContext,
            MailboxCultureType mailboxCulture, RequestServerVersion requestServerVersion, DateTimePrecisionType dateTimePrecision,
            TimeZoneContextType timeZoneContext, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            SerializedSecurityContext = serializedSecurityContext;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            DateTimePrecision = dateTimePrecision;
            TimeZoneContext = timeZoneContext;
            FindItem = findItem;
        }
    }

    /// <summary>
    /// The field cannot be named FindItemResponse because a C# member may not share its class's
    /// name, so Name restores that element name on the wire.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        [MessageBodyMember(Name = "FindItemResponse", Namespace = EwsNamespaces.Messages, Order = 0)]
        public FindItemResponseType FindItemResponse1;
    }

    /// <summary>
    /// The header classes declare no members, so an instance serializes as an empty element.
    /// </summary>
    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ExchangeImpersonationType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class SerializedSecurityContextType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class MailboxCultureType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class RequestServerVersion
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class TimeZoneContextType
    {
    }

    /// <summary>
    /// Seconds is the only member, so a DateTimePrecision header can only carry the text "Seconds".
    /// </summary>
    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum DateTimePrecisionType
    {
        Seconds,
    }

    /// <summary>
    /// The Order values fix the element sequence as ItemShape, then CalendarView, then
    /// ParentFolderIds. XmlSerializer requires Order on every element member once one member uses
    /// it, and Traversal is exempt because it is an attribute.
    /// </summary>
    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemType
    {
        [XmlElement(Order = 0)]
        public ItemResponseShapeType ItemShape { get; set; }

        /// <summary>
        /// Item is typed object, but only CalendarViewType is mapped, under the element name
        /// CalendarView. Assigning any other type makes serialization throw.
        /// </summary>
        [XmlElement("CalendarView", typeof(CalendarViewType), Order = 1)]
        public object Item { get; set; }

        /// <summary>
        /// The array is written as a ParentFolderIds wrapper with DistinguishedFolderId children in
        /// the types namespace; only that derived type is mapped.
        /// </summary>
        [XmlArray(Order = 2)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNamespaces.Types, IsNullable = false)]
        public BaseFolderIdType[] ParentFolderIds { get; set; }

        /// <summary>
        /// Shallow is the only member and is the value 0, and XmlSerializer writes enum attributes
        /// even at their default, so every request carries Traversal="Shallow".
        /// </summary>
        [XmlAttribute]
        public ItemQueryTraversalType Traversal { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ItemQueryTraversalType
    {
        Shallow,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum DefaultShapeNamesType
    {
        AllProperties,
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class CalendarViewType
    {
        /// <summary>
        /// This follows XmlSerializer's Specified pattern: the MaxEntriesReturned attribute is
        /// written only while MaxEntriesReturnedSpecified is true, so setting the number alone
        /// sends nothing.
        /// </summary>
        [XmlAttribute]
        public int MaxEntriesReturned { get; set; }

        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified { get; set; }

        /// <summary>
        /// DateTime attributes are written by their Kind: Utc ends in Z, Local carries the
        /// machine's offset, and Unspecified carries no zone at all.
        /// </summary>
        [XmlAttribute]
        public DateTime StartDate { get; set; }

        [XmlAttribute]
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// XmlInclude lets the serializer accept the derived folder id wherever the base type is
    /// declared.
    /// </summary>
    [XmlInclude(typeof(DistinguishedFolderIdType))]
    [XmlType(Namespace = EwsNamespaces.Types)]
    public abstract class BaseFolderIdType
    {
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum DistinguishedFolderIdNameType
    {
        calendar,
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ArrayOfResponseMessagesType
    {
        /// <summary>
        /// Only FindItemResponseMessage elements are mapped into Items; other child elements are
        /// skipped when reading.
        /// </summary>
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items { get; set; }
    }

    [XmlInclude(typeof(FindItemResponseMessageType))]
    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ResponseMessageType
    {
        public string MessageText { get; set; }

        public string ResponseCode { get; set; }

        /// <summary>
        /// A ResponseClass value outside Success, Warning and Error makes deserialization throw.
        /// </summary>
        [XmlAttribute]
        public ResponseClassType ResponseClass { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error,
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class FindItemParentType
    {
        /// <summary>
        /// Callers must cast Item to ArrayOfRealItemsType, which is the only type mapped to the
        /// Items element.
        /// </summary>
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ArrayOfRealItemsType
    {
        /// <summary>
        /// CalendarItem and Item elements land in one array in document order, as CalendarItemType
        /// and ItemType respectively. Other item element names are skipped.
        /// </summary>
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        [XmlElement("Item", typeof(ItemType))]
        public ItemType[] Items { get; set; }
    }

    [XmlInclude(typeof(CalendarItemType))]
    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemType
    {
        public ItemIdType ItemId { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// Categories is read from a Categories wrapper holding String children.
        /// </summary>
        [XmlArrayItem("String", IsNullable = false)]
        public string[] Categories { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemIdType
    {
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class CalendarItemType : ItemType
    {
        /// <summary>
        /// When read, a value ending in Z becomes Utc, and a value with an offset is converted to
        /// the machine's Local time.
        /// </summary>
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        /// <summary>
        /// IsAllDayEvent stays false when the element is absent.
        /// </summary>
        public bool IsAllDayEvent { get; set; }

        public string Location { get; set; }
    }
}
