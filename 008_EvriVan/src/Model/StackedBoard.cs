/*
 * Holds stacked-board records as plain strings: StackedBoard keeps time, SN and mac, while
 * StackedBoard_Token keeps only time and mac.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class StackedBoard
    {


        public string time { get; set; }


        public string SN { get; set; }

        public string mac { get; set; }


    }
    public class StackedBoard_Token
    {
        public string time { get; set; }

        public string mac { get; set; }


    }
}
