/*
 * Reply shape for a provisioning request, carrying settings, a code, an error flag and a message.
 */
namespace EmsMobileApp.Model
{
    public class EmsProvisionResponse
    {
        public EmsSetting EmsSetting { get; set; }
        public string Code { get; set; }
        public bool IsError { get; set; }
        public string Message { get; set; } = "";
    }
}
