/*
 * Holds a single settable error message string.
 */
namespace CSRecoveryAssistant
{
    public class ErrorStore
    {
        public string ErrorMessage { get; set; }
    }
}
