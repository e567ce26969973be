/// <summary>
/// Named AI behaviour modes; the zero default value is LetAiDecide.
/// </summary>
public enum AiState 
{ 
    LetAiDecide,
    Hunt, 
    Strafe,
    Idle, 
    Wander, 
    Attack 
}
