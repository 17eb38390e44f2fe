/*
 * Describes one sheet that writes a flat list of Item rows with no header fields. SetData inserts
 * each Item through InsertListRow in list order and does nothing else. Item holds a customer code
 * and name, month values and the columns shiji, stock, wenti, duiche, time, userid and person, all
 * as strings.
 */
using HH.Project.Utils.ExportExcel.ExportExcelCore;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolix.RF.WebApi.Template_Models
{
     public  class Template_MonthInput
    {
        public class Sheet1 : SheetAbs
        {
            public IList<Item> ListData { get; set; }

            public override void SetData()
            {
                // ListData must not be null, because Count() throws on null. This sheet calls
                // neither ReplaceSheetData nor any merge, so only the list rows are written.
                if (ListData.Count() > 0) InsertList(ListData);
            }
            /// <summary>
            /// The body is empty, so this sheet adds nothing when SetData2 is called, whatever the
            /// value of a.
            /// </summary>
            public override void SetData2(int a)
            {

            }
            public void InsertList(IList<Item> Lists)
            {

                // A null Lists throws at the foreach, and each Item becomes one row in the order
                // given.
                foreach (Item r in Lists)
                {
                    base.InsertListRow(r);
                }

            }

            public class Item
            {
                public string SN { get; set; }
                public string customerCode { get; set; }
                public string customerName { get; set; }
                public string month { get; set; }
                public string monthPD { get; set; }
                public string shiji { get; set; }
                public string stock {get;set;}
                public string wenti {get;set;}
                public string duiche {get;set;}
                public string time {get;set;}
                public string userid {get;set;}
                public string person {get;set;}
            }
        }
    }
}
