using System;
using System.Linq;
using System.Threading.Tasks;
using Sytazo.Net.Http;
using Win.AppConfig;

namespace ResidentSideBar.Business.Weather
{
    /// <summary>
    /// 天气服务：地址和令牌来自设置 [weather] weather_api_address、weather_api_token
    /// </summary>
    public class WeatherService
    {
        private const string Section = "weather";

        /// <summary>
        /// 当前天气：今天的预报文字、小图标和当前温度；没有配置地址、请求失败或业务失败时抛出异常
        /// </summary>
        public async Task<Weather> GetCurrentWeather(string language, string cityName)
        {
            // The address is read on every call, so configuration changes apply to the next
            // request.
            var address = AppConfig.GetSettingValue("weather_api_address", string.Empty, Section);
            if (string.IsNullOrEmpty(address))
            {
                throw new InvalidOperationException("没有配置天气服务地址 weather_api_address");
            }

            var request = new GetWeatherInfoRequest(language, cityName);
            var token = AppConfig.GetSettingValue("weather_api_token", string.Empty, Section);
            if (!string.IsNullOrEmpty(token))
            {
                // The token is sent as the raw Authorization value, with no scheme added. It is
                // omitted when empty.
                request.HeaderCollection["Authorization"] = token;
            }

            var response = await new JsonHttpClient(address).SendAsync<GetWeatherInfoResponse>(request);
            if (response == null || !response.IsSuccessBusiness)
            {
                throw new InvalidOperationException($"获取天气失败：{response?.Code} {response?.Message}");
            }

            // The first forecast is treated as today. An empty or missing list throws.
            var today = response.Forecasts?.FirstOrDefault() ?? throw new InvalidOperationException("天气预报为空");
            // The temperature comes from the response itself, not from the forecast entry.
            return new Weather(response.CurTemperature, today.WeatherText, today.WeatherIconSmall);
        }
    }
}
