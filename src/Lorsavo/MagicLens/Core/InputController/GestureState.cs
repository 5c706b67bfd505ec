namespace Lorsavo.MagicLens.Core.InputController
{
    /// <summary>
    /// The phase of a drag or zoom gesture. The files spell each phase several ways; spellings of the same
    /// phase share a value.
    /// </summary>
    public enum GestureState
    {
        Start = 0,
        Began = Start,
        BEGAN = Start,
        BEGIN = Start,

        Move = 1,
        Update = Move,
        Changed = Move,
        Continue = Move,

        End = 2,
        Ended = End,
        ENDED = End,
        END = End,
        Stop = End
    }
}
