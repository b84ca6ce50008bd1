/*
 * Immutable snapshot of the current weather: temperature, description text and small icon URL.
 */
namespace ResidentSideBar.Business.Weather
{
    public class Weather
    {
        public Weather(int curTemperature, string weatherText, string weatherIconSmallUrl)
        {
            // A null text or icon URL throws, so both properties are always non-null; the
            // temperature takes any int.
            WeatherText = weatherText ?? throw new System.ArgumentNullException(nameof(weatherText));
            WeatherIconSmall = weatherIconSmallUrl ?? throw new System.ArgumentNullException(nameof(weatherIconSmallUrl));
            CurTemperature = curTemperature;
        }

        public int CurTemperature { get; }
        public string WeatherIconSmall { get; }
        public string WeatherText { get; }
    }
}
