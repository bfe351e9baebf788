/*
 * Plain data holder with an Id plus text for heading, description, image, dates and URL.
 */
namespace evmefen
{
    public class EVMEFENExtra
    {
        public int Id { get; set; }
        public string heading { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Dates are unparsed strings, so no format is enforced here.
        /// </summary>
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string URL { get; set; }
    }
}
