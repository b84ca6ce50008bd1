/*
 * Request and response types for the three-day forecast call: the request builds the endpoint path
 * with optional language and city query parameters, and the response carries current conditions
 * plus a forecasts array, with business success decided by code and message.
 */
using System.Runtime.Serialization;
using Sytazo.Net.Http;

namespace ResidentSideBar.Business.Weather
{
    public class GetWeatherInfoRequest : JsonRequest
    {
        public GetWeatherInfoRequest(string language = "", string cityName = "")
        {
            string url = "globalweather/v1/open/api/forcast3day";
            // With both values the query is ?lang=...&cityname=..., so en and Paris give
            // ?lang=en&cityname=Paris; otherwise at most one is set, so one branch below adds a
            // single parameter, and with neither the path has no query. Values are appended as
            // given.
            if (!string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(cityName))
            {
                url += "?lang=" + language + "&cityname=" + cityName;
            }
            else
            {
                if (!string.IsNullOrEmpty(language))
                {
                    url += "?lang=" + language;
                }

                if (!string.IsNullOrEmpty(cityName))
                {
                    url += "?cityname=" + cityName;
                }
            }

            Url = url;
            HeaderCollection = new System.Net.WebHeaderCollection();
            HeaderCollection.Add("Authorization", "weather-service-jwt");
        }
    }

    [DataContract]
    public class GetWeatherInfoResponse : JsonResponse
    {
        //业务相关返回的返回错误码, [200 正确   非200 错误]
        [DataMember(Name = "code")]
        public int Code { get; private set; }

        [DataMember(Name = "message")]
        public string Message { get; private set; }

        [DataMember(Name = "curTemperature")]
        public int CurTemperature { get; private set; }

        [DataMember(Name = "localizedName")]
        public string LocalizedName { get; private set; }

        [DataMember(Name = "temperatureUnit")]
        public string TemperatureUnit { get; private set; }

        [DataMember(Name = "country")]
        public string Country { get; private set; }

        [DataMember(Name = "day")]
        public string Day { get; private set; }

        [DataMember(Name = "forecasts")]
        public WeatherDetails[] Forecasts { get; private set; }

        [DataMember(Name = "lastUpdate")]
        public string LastUpdate { get; private set; }

        /// <summary>
        /// Success needs both code 200 and a message exactly equal to ok, compared
        /// case-sensitively.
        /// </summary>
        public override bool IsSuccessBusiness => Code == 200 && "ok".Equals(Message);
    }
}
