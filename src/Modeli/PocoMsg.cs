/*
 * Save result: Valid tells whether it succeeded; Msg holds the message.
 */
namespace FiskalniPrevoditelj.Modeli
{
    public class PocoMsg
    {
        public bool Valid { get; set; }
        public string Msg { get; set; }
    }
}
