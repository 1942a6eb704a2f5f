/*
 * Holds the listings collected by the importers, split by rent or sell, plus the user's selection
 * that is then imported one item at a time through a cursor. Add, CurrImportItem and the keyword
 * filter take one lock that all instances share. TryImportNext advances the cursor over
 * SelectList, and IsOver, ImportOverCount and ImportAllCount report progress against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HouseClient.WebInfoImport
{
    public class ImportData
    {
        /// <summary>
        /// Static, so every ImportData instance serialises on the same object.
        /// </summary>
        private static object _Lock = new object();

        public List<ImportDataItem> RentList;
        public List<ImportDataItem> SellList;

        public List<ImportDataItem> SelectList;
        /// <summary>
        /// Index into SelectList of the item being imported. It starts at -1, meaning nothing has
        /// been handed out yet.
        /// </summary>
        int currImportIndex;

        public ImportData()
        {
            currImportIndex = -1;
            RentList = new List<ImportDataItem>();
            SellList = new List<ImportDataItem>();
            SelectList = new List<ImportDataItem>();
        }

        /// <summary>
        /// Items are routed by ViewData.Type; a type other than Rent or Sell is not stored
        /// anywhere.
        /// </summary>
        public void Add(ImportDataItem item)
        {
            lock (_Lock)
            {
                if (item.ViewData.Type == HouseDataType.Rent)
                {
                    RentList.Add(item);
                }
                else if (item.ViewData.Type == HouseDataType.Sell)
                {
                    SellList.Add(item);
                }
            }
        }

        public ImportDataItem CurrImportItem
        {
            get
            {
                lock (_Lock)
                {
                    // Gives null before the first TryImportNext (index -1), and also if SelectList
                    // has fewer items than the cursor.
                    if (this.currImportIndex >= 0 && SelectList.Count > this.currImportIndex)
                    {
                        return SelectList[this.currImportIndex];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Example with three selected items: the index goes from -1 to 0, 1 and 2 on three calls
        /// that return true; the fourth call sees 3 &gt;= 3 and returns false without moving.
        /// </summary>
        public bool TryImportNext()
        {
            if (IsOver)
            {
                return false;
            }
            currImportIndex++;
            return true;
        }

        public bool IsOver
        {
            get
            {
                return currImportIndex + 1 >= SelectList.Count;
            }
        }

        /// <summary>
        /// Counts the item now handed out as done: after the first successful TryImportNext this is
        /// 1.
        /// </summary>
        public int ImportOverCount
        {
            get
            {
                return currImportIndex + 1;
            }
        }

        public int ImportAllCount
        {
            get
            {
                return SelectList.Count;
            }
        }

        /// <summary>
        /// Any type other than Rent reads SellList.
        /// </summary>
        public List<ImportDataItem> GetViewDataList(HouseDataType type, string keyword)
        {
            List<ImportDataItem> resultList = new List<ImportDataItem>();
            List<ImportDataItem> list = type == HouseDataType.Rent ? RentList : SellList;
            
            // With no keyword the live list itself is returned, not a copy, so changes to it show
            // up in the stored data.
            if (string.IsNullOrEmpty(keyword))
            {
                resultList = list;
            }
            else
            {
                if (list != null)
                {
                    lock (_Lock)
                    {
                        foreach (var item in list)
                        {
                            // A plain case-sensitive substring test on the summary text.
                            if (item.ViewData.SimpleInfo.Contains(keyword))
                            {
                                resultList.Add(item);
                            }
                        }
                    }
                }
            }
            return resultList;
        }

    }

    public class ImportDataItem
    {
        public ViewData ViewData;
        public HouseData HouseData;

        public ImportDataItem()
        {
        }

    }

    public class ViewData
    {
        public string Id;
        public string Url;
        public string SimpleInfo;
        public HouseDataType Type;

        public ViewData()
        {
            // Every ViewData gets a fresh GUID string as its Id, so entries stay distinct even
            // when two share the same URL.
            Id = Guid.NewGuid().ToString();
        }

    }
}
