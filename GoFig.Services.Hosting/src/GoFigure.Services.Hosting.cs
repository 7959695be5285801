/*
 * Serves configuration settings over WCF in two formats: the XML service serializes a setting with
 * GoFigure.XML, and the REST service answers HTTP GET with GoFigure.JSON output. Both check
 * GoFigure.Has before reading with GoFigure.Get<Object>, pass 1000 to each call, and return null
 * for unknown keys.
 */
namespace GoFig.Services.Hosting
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.ServiceModel.Activation;

    [ServiceContract]
    public interface IGoFigureXmlService
    {
        [OperationContract]
        String Get(String settingKey);
    }

    [ServiceContract]
    public interface IGoFigureRestService
    {
        [OperationContract]
        [WebGet(UriTemplate = "{*settingKey}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        String Get(String settingKey);
    }
    
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class GoFigureXmlService : IGoFigureXmlService
    {
        public String Get(String settingKey)
        {
            if (!GoFigure.Has(settingKey, 1000))
            {
                return null;
            }

            var setting = GoFigure.Get<Object>(settingKey, null, 1000);
            string result = GoFigure.XML.Serialize(setting);
            return result;
        }
    }

    /// <summary>
    /// PerCall builds a new service instance for every request.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class GoFigureRestService : IGoFigureRestService
    {
        public String Get(String settingKey)
        {
            if (!GoFigure.Has(settingKey, 1000))
                return null;

            var setting = GoFigure.Get<Object>(settingKey, null, 1000);
            return GoFigure.JSON.Serialize(setting);
        }
    }

}
