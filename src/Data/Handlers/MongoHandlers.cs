using Dallanix.Data.Models.Mongo;
using Dallanix.Data.MongoDocumentModels;
using MongoDB.Driver;

namespace Dallanix.Data.Handlers
{
    /// <summary>
    /// Company-wide settings, one document a company in the CompanyGlobalSetting collection.
    /// </summary>
    public class SettingMongoDataHandler
    {
        private readonly IMongoCollection<CompanyGlobalSetting> _settings;

        public SettingMongoDataHandler(IMongoDatabase database)
        {
            _settings = database.GetCollection<CompanyGlobalSetting>("CompanyGlobalSetting");
        }

        public CompanyGlobalSetting FindSettings(long companyId)
        {
            return _settings.Find(s => s.CompanyId == companyId).FirstOrDefault();
        }

        /// <summary>
        /// Stores the company's settings with the documents remark taken from its preferences: a new
        /// document, or the existing one completed.
        /// </summary>
        public CompanyGlobalSetting SetDefaultSettings(long companyId, string remarks, CompanyGlobalSetting companyGlobalSetting)
        {
            var settings = companyGlobalSetting ?? new CompanyGlobalSetting { CompanyId = companyId };
            settings.DocumentsRemark = remarks;
            _settings.ReplaceOne(s => s.CompanyId == companyId, settings, new ReplaceOptions { IsUpsert = true });
            return settings;
        }
    }

    /// <summary>
    /// A user's settings in one company, in the UserSetting collection.
    /// </summary>
    public class UserSettingMongoDataHandler
    {
        private readonly IMongoCollection<UserSetting> _settings;

        public UserSettingMongoDataHandler(IMongoDatabase database)
        {
            _settings = database.GetCollection<UserSetting>("UserSetting");
        }

        public UserSetting FindSettings(long companyId, long userId)
        {
            return _settings.Find(s => s.CompanyId == companyId && s.UserId == userId).FirstOrDefault();
        }

        public UserSetting SetDefaultSettings(long companyId, long userId)
        {
            var settings = new UserSetting { CompanyId = companyId, UserId = userId };
            _settings.InsertOne(settings);
            return settings;
        }
    }

    /// <summary>
    /// A user's log document, in the UserLog collection.
    /// </summary>
    public class UserLogMongoHandler
    {
        private readonly IMongoCollection<UserLog> _logs;

        public UserLogMongoHandler(IMongoDatabase database)
        {
            _logs = database.GetCollection<UserLog>("UserLog");
        }

        public UserLog FindUser(long userId)
        {
            return _logs.Find(l => l.UserId == userId).FirstOrDefault();
        }
    }
}
