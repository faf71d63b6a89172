namespace Meldaro.Api.Responses
{
    /// <summary>
    /// A general ErrorHandler event handler.
    /// </summary>
    public delegate void ErrorHandler<in T>(object sender, T args) where T : ErrorEventArgs;
}
