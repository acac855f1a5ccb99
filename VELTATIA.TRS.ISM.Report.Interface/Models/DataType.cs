namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// How the client asks for the value of a report variable (the input it shows).
    /// </summary>
    public enum DataType
    {
        String,
        STRING,
        Text,
        Search,
        ObjectId,
        Date,
        DateTime,
        Boolean,
        Checkbox,
        Optional,
        List,
        StringList,
        SingleStringList,
        EnumerableValues,
        UserList,
        Combo,
        ComboBox,
        SimpleCombobox,
        DropdownList,
        SelectBox,
        SELECTION,
        SingleSelect,
        LookupSingle,
        Choice,
        MultipleChoice,
        MultipleItems,
        MultipleSelect,
        MultiSelect,
        MultiCheckbox,
        CheckBoxList
    }
}
