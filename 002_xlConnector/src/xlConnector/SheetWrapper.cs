/*
 * Holds an OpenXML worksheet, usable by reference across application domains, and saves it on
 * request.
 */
using System;
using DocumentFormat.OpenXml.Spreadsheet;

namespace xlConnector
{
    class SheetWrapper : MarshalByRefObject
    {

        public Worksheet mySheet { get; set; }

        public void Save()
        {
            mySheet.Save();
        }


        public void ShowMe()
        {
        }



    }
}
