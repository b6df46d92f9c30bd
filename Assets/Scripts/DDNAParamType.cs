/// <summary>
/// The value type of an analytics event parameter.
/// </summary>
public enum DDNAParamType
{
    /// <summary>
    /// Selects which storage field of a parameter holds its value.
    /// </summary>
    STRING,
    BOOL,
    INT,
    FLOAT
}
