namespace ObdeLor.OfficeTrainer
{
    /// <summary>एक check का परिणाम — कौन सा प्रश्न, पास हुआ या नहीं, और टिप्पणी।</summary>
    internal sealed class CheckOutcome
    {
        /// <summary>
        /// Spec is the question this check belongs to.
        /// </summary>
        public QuestionSpec Spec;
        public bool Ok;
        public string Note;
    }
}
