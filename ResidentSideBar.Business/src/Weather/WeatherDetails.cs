/*
 * One day of a weather forecast as read from JSON: temperature range and unit, day and night
 * condition codes, texts and icons, the date and weekday, and wind direction, speed and scale.
 */
using System.Runtime.Serialization;

namespace ResidentSideBar.Business.Weather
{
    [DataContract]
    public class WeatherDetails
    {
        /// <summary>
        /// Private setters leave these values to the deserializer, which fills them by data member
        /// name, so code outside the class can only read them.
        /// </summary>
        [DataMember(Name = "min")]
        public double Min { get; private set; }

        [DataMember(Name = "max")]
        public double Max { get; private set; }

        [DataMember(Name = "weatherCode")]
        public int WeatherCode { get; private set; }

        [DataMember(Name = "weatherText")]
        public string WeatherText { get; private set; }

        [DataMember(Name = "temperatureUnit")]
        public string TemperatureUnit { get; private set; }

        [DataMember(Name = "weatherIcon")]
        public string WeatherIcon { get; private set; }

        [DataMember(Name = "weatherIconSmall")]
        public string WeatherIconSmall { get; private set; }

        [DataMember(Name = "day")]
        public string Day { get; private set; }

        [DataMember(Name = "weekDay")]
        public string WeekDay { get; private set; }

        /// <summary>
        /// The night fields mirror the day code, text and icons above under their own keys.
        /// </summary>
        [DataMember(Name = "weatherCodeNight")]
        public int WeatherCodeNight { get; private set; }

        [DataMember(Name = "weatherTextNight")]
        public string WeatherTextNight { get; private set; }

        [DataMember(Name = "weatherIconNight")]
        public string WeatherIconNight { get; private set; }

        [DataMember(Name = "weatherIconNightSmall")]
        public string WeatherIconNightSmall { get; private set; }

        [DataMember(Name = "windDirection")]
        public string WindDirection { get; private set; }

        /// <summary>
        /// Wind direction arrives both as text and as a numeric degree value.
        /// </summary>
        [DataMember(Name = "windDirectionDegree")]
        public double WindDirectionDegree { get; private set; }

        [DataMember(Name = "windSpeed")]
        public double WindSpeed { get; private set; }

        [DataMember(Name = "windScale")]
        public double WindScale { get; private set; }
    }
}
