// SOAP client of the Exchange web service, written from its public schemas: the FindItem call on the calendar and no more.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    static class Ns
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [ServiceContract(Namespace = Ns.Messages)]
    public interface ExchangeServicePortType
    {
        [OperationContract(Action = Ns.Messages + "/FindItem")]
        [XmlSerializerFormat]
        FindItemResponse FindItem(FindItemRequest request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = Ns.Types)] public ExchangeImpersonationType ExchangeImpersonation;
        [MessageHeader(Namespace = Ns.Types)] public MailboxCultureType MailboxCulture;
        [MessageHeader(Namespace = Ns.Types)] public RequestServerVersion RequestServerVersion;
        [MessageHeader(Namespace = Ns.Types)] public TimeZoneContextType TimeZoneContext;
        [MessageHeader(Namespace = Ns.Types)] public DateTimePrecisionType DateTimePrecision;
        [MessageHeader(Namespace = Ns.Types)] public ManagementRoleType ManagementRole;
        [MessageBodyMember(Namespace = Ns.Messages, Order = 0)] public FindItemType FindItem;

        public FindItemRequest(ExchangeImpersonationType exchangeImpersonation, MailboxCultureType mailboxCulture, RequestServerVersion requestServerVersion,
            TimeZoneContextType timeZoneContext, DateTimePrecisionType dateTimePrecision, ManagementRoleType managementRole, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            TimeZoneContext = timeZoneContext;
            DateTimePrecision = dateTimePrecision;
            ManagementRole = managementRole;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        [MessageBodyMember(Name = "FindItemResponse", Namespace = Ns.Messages, Order = 0)] public FindItemResponseType FindItemResponse1;
    }

    [XmlType(Namespace = Ns.Types)] public class ExchangeImpersonationType { }
    [XmlType(Namespace = Ns.Types)] public class MailboxCultureType { }
    [XmlType(Namespace = Ns.Types)] public class RequestServerVersion { }
    [XmlType(Namespace = Ns.Types)] public class TimeZoneContextType { }
    [XmlType(Namespace = Ns.Types)] public class ManagementRoleType { }
    [XmlType(Namespace = Ns.Types)] public enum DateTimePrecisionType { Seconds }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemType
    {
        public ItemResponseShapeType ItemShape;
        [XmlElement("CalendarView")] public CalendarViewType Item;
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.Types)] public BaseFolderIdType[] ParentFolderIds;
        [XmlAttribute] public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = Ns.Types)] public enum DefaultShapeNamesType { Default }
    [XmlType(Namespace = Ns.Types)] public enum ItemQueryTraversalType { Shallow }
    [XmlType(Namespace = Ns.Types)] public enum DistinguishedFolderIdNameType { calendar }

    [XmlType(Namespace = Ns.Types)]
    public class CalendarViewType
    {
        [XmlAttribute] public int MaxEntriesReturned;
        [XmlIgnore] public bool MaxEntriesReturnedSpecified;
        [XmlAttribute] public DateTime StartDate;
        [XmlAttribute] public DateTime EndDate;
    }

    [XmlType(Namespace = Ns.Types)] public abstract class BaseFolderIdType { }

    [XmlType(Namespace = Ns.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute] public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = Ns.Messages)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("FindItemResponseMessage")] public FindItemResponseMessageType[] Items;
    }

    [XmlType(Namespace = Ns.Types)] public enum ResponseClassType { Success, Warning, Error }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemResponseMessageType
    {
        public string MessageText;
        public string ResponseCode;
        public FindItemParentType RootFolder;
        [XmlAttribute] public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = Ns.Types)]
    public class FindItemParentType
    {
        [XmlElement("Items", typeof(ArrayOfRealItemsType))] public object Item;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ArrayOfRealItemsType
    {
        [XmlElement("CalendarItem")] public CalendarItemType[] Items;
    }

    [XmlType(Namespace = Ns.Types)]
    public class CalendarItemType
    {
        public ItemIdType ItemId;
        public string Subject;
        [XmlArrayItem("String")] public string[] Categories;
        public DateTime Start;
        public DateTime End;
        public bool IsAllDayEvent;
        public string Location;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ItemIdType
    {
        [XmlAttribute] public string Id;
    }
}
