/*
 * Groups the ESIR and translator settings in one object.
 */
using EsirDriver.Modeli;

namespace FiskalniPrevoditelj.Modeli
{
    public class ConfigModel
    {
        public EsirConfigModel EsirConfigModel { get; set; }
        public PrevoditeljSettingModel PrevoditeljSettingModel { get; set; }
    }
}
