/// <summary>
/// The kinds of question; Text, Image and Video index the creator's buttons.
/// </summary>
public enum QuestionType
{
    Text = 0,
    Image = 1,
    Video = 2,
    /// <summary>
    /// From here the members take the implicit values 3, 4 and 5.
    /// </summary>
    Decision,
    Dialogue,
    MultipleChoiceQuestion
}
