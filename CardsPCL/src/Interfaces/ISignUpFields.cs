namespace CardsPCL.Interfaces
{
    /// <summary>The sign-up form as SignUpHelper checks it; PrepareTexts normalises the entries first.</summary>
    public interface ISignUpFields
    {
        string Name { get; }
        string Surname { get; }
        string Position { get; }
        string Company { get; }

        void PrepareTexts();
    }
}
