/*
 * Translator settings: the polled input folder, the response folder, the polling interval in
 * milliseconds, the tax label put on every item, and the switch that Start checks.
 */
using System.ComponentModel.DataAnnotations;

namespace EsirDriver.Modeli
{
    public class PrevoditeljSettingModel
    {
        public string PathInputFiles { get; set; }
        public string PathOutputFiles { get; set; }
        public int ReadFolderEvryMiliSec { get; set; } = 1000;
        public string DefSklSifra { get; set; }

        [Required(ErrorMessage = "Poreska stopa u upotrebi je obavezna")]
        public string PodrazumjevanaPoreskaStopa { get; set; }
        public bool Enabled { get; set; }
    }
}
