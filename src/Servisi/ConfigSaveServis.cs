/*
 * Loads and saves the two settings models as esir.json and prevoditelj.json in a folder given at
 * construction. Loading a missing file falls back to a default instance instead of failing. Saving
 * validates the data annotations first and reports validation and file errors in a PocoMsg instead
 * of throwing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using EsirDriver.Modeli;
using FiskalniPrevoditelj.Modeli;

namespace FiskalniPrevoditelj.Servisi
{
    /// <summary>
    /// Both settings models as JSON files in one folder.
    /// </summary>
    public class ConfigSaveServis
    {
        private readonly string _folder;

        public ConfigSaveServis(string folder)
        {
            _folder = folder;
        }

        public Task<EsirConfigModel> GetEsirConfg() => Ucitaj<EsirConfigModel>("esir.json");

        public Task<PrevoditeljSettingModel> GetPrevoditeljConfg() => Ucitaj<PrevoditeljSettingModel>("prevoditelj.json");

        public Task<PocoMsg> SetEsirConfg(EsirConfigModel model) => Spasi("esir.json", model);

        public Task<PocoMsg> SetPrevoditeljConfg(PrevoditeljSettingModel model) => Spasi("prevoditelj.json", model);

        private async Task<T> Ucitaj<T>(string ime) where T : new()
        {
            string putanja = Path.Combine(_folder, ime);
            // A missing file, or one holding JSON null, gives a new instance with its defaults,
            // such as TimeoutInSec 10. Default serializer options are used, so property names must
            // match exactly.
            if (!File.Exists(putanja))
            {
                return new T();
            }
            await using FileStream fajl = File.OpenRead(putanja);
            return await JsonSerializer.DeserializeAsync<T>(fajl) ?? new T();
        }

        private async Task<PocoMsg> Spasi<T>(string ime, T model)
        {
            var greske = new List<ValidationResult>();
            // All properties are validated, so a PrevoditeljSettingModel with an empty or missing
            // PodrazumjevanaPoreskaStopa is refused with its error message, and nothing is
            // written.
            if (!Validator.TryValidateObject(model, new ValidationContext(model), greske, true))
            {
                return new PocoMsg { Valid = false, Msg = string.Join(" ", greske.Select(g => g.ErrorMessage)) };
            }
            string putanja = Path.Combine(_folder, ime);
            try
            {
                // Creates the folder on the first save.
                Directory.CreateDirectory(_folder);
                await File.WriteAllTextAsync(putanja, JsonSerializer.Serialize(model));
                return new PocoMsg { Valid = true, Msg = $"Postavke spašene u {putanja}" };
            }
            catch (Exception ex)
            {
                return new PocoMsg { Valid = false, Msg = $"Postavke nisu spašene: {ex.Message}" };
            }
        }
    }
}
