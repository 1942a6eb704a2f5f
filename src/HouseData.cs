using System.Collections.Generic;

namespace HouseClient
{
    /// <summary>
    /// Whether a listing is offered for rent or for sale; the form builds its cell names from the
    /// member name (dgv_Rent_Col_ChkBox, dgv_Sell_Col_Info).
    /// </summary>
    public enum HouseDataType
    {
        Rent,
        Sell
    }

    /// <summary>
    /// One house as read from a portal's detail page and saved to the local database.
    /// </summary>
    public class HouseData
    {
        public string Id;
        public string CurrentUrl;
        public string Title;
        public string Price;
        public string Area;
        public string Community;
        public string Description;
        public List<string> ImageUrls = new List<string>();
    }
}
