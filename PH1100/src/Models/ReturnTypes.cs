namespace PH1100.Models
{
    /// <summary>
    /// The kind of result a ComReturns carries.
    /// </summary>
    public enum ReturnTypes
    {
        Error,
        PortName,
        Rs485
    }
}
