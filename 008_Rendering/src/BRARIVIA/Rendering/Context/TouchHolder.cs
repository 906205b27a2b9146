namespace BRARIVIA.Rendering.Context
{
    /// <summary>
    /// This class is a utility class used to touch the wrapping object (render context) before handling native pointers and structs:
    /// Since DisposableComposite object can contain multiple objects (render context, tools etc.), we can't be sure that we
    /// synchronize objects, unless we touch the render context when we want to handle native handles etc. 
    /// </summary>
    public class TouchHolder
    {
        /// <summary>
        /// This function should be called every time one wants to execute the original methods. 
        /// </summary>
        protected void Touch()
        {
            // Marks that the handle was used. The flag stays set until UnTouch is called.
            SetTouched(true);
        }

        private bool touched;
        /// <summary>
        /// Indicates if there were references to this object that used its pointer (Handle). 
        /// </summary>
        public bool Touched
        {
            get
            {
                return touched;
            }
        }
        /// <summary>
        /// This is the only writer of the flag. Touch and UnTouch are the entry points.
        /// </summary>
        private void SetTouched(bool value)
        {
            touched = value;
        }
        /// <summary>
        /// This function should be called every time the original object needs to use its native pointer
        /// </summary>
        public void UnTouch()
        {
            SetTouched(false);
        }
    }
}
