/// <summary>
/// Attack phase values; None is the zero default, followed by three named phases.
/// </summary>
public enum EnemyAttackState 
{
    None,
    Telegraphing,
    Attacking,
    Recovering,
}
