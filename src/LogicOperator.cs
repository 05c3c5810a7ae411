/// <summary>
/// Three operator kinds, taking the default values 0, 1 and 2.
/// </summary>
public enum LogicOperator
{
    And,
    Or,
    Not,
}
