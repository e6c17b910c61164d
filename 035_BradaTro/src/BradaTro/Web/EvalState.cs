namespace BradaTro.Web
{
    /// <summary>
    /// Licence state sent as the "eval" argument of the call-home requests from the licensing page.
    /// </summary>
    public enum EvalState
    {
        KeyValid = 0,
        KeyEval = 1,
        KeyInvalid = 2
    }
}
