/*
 * Mongo document shapes that the setting and log handlers read and write. The classes marked
 * BsonIgnoreExtraElements accept stored documents carrying fields they do not declare, and Connect
 * declares no fields at all.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data.MongoDocumentModels
{
    [BsonIgnoreExtraElements]
    public class CompanyGlobalSetting
    {
        public long CompanyId { get; set; }
        public string DocumentsRemark { get; set; }
    }

    [BsonIgnoreExtraElements]
    public class UserSetting
    {
        public long CompanyId { get; set; }
        public long UserId { get; set; }
    }

    public class Connect
    {
    }
}

namespace Dallanix.Data.Models.Mongo
{
    [BsonIgnoreExtraElements]
    public class UserLog
    {
        public long UserId { get; set; }
        public string FreshChatRestoreId { get; set; }
        public string AdvanceFreshChatRestoreId { get; set; }
    }
}
