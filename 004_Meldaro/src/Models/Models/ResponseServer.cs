/*
 * A plain pair of MobileID and ServerID with no JSON attributes, so serialization uses the
 * property names as they are.
 */
namespace Meldaro.Models.Models
{
    public class ResponseServer
    {
        public int MobileID { get; set; }
        public int ServerID { get; set; }
    }
}
