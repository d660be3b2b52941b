/*
 * A view that edits one Variable's value.
 */
namespace Core
{
    internal interface IVarValueEditor
    {
        Variable VarValue { get; set; }

        void RegisterEvent();

        void UnRegisterEvent();

        void Refresh();
    }
}
