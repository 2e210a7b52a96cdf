/*
 * Bundles one vector operation's name, type, description text and two localized images, with a
 * display height for each image. The images are built once, in the constructor, from resource keys
 * looked up through the LocalizationProvider instance.
 */
namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    using SIMULTAN.Util.Localize;
    using System.Windows.Controls;


    public class VectorOperationDescriptionVM
    {
        public string Operation { get; private set; }

        public string DescriptionText { get; private set; }
        public Image DescriptionLHS { get; private set; }
        public double LHS_Height { get; private set; }
        public Image DescriptionRHS { get; private set; }
        public double RHS_Height { get; private set; }

        public ParameterStructure.Values.MVOperationType OperationType { get; }

        /// <summary>
        /// Each key is turned into an image source through the localization provider, and each
        /// result is wrapped in its own new Image control. The heights are stored as given and are
        /// not applied to the images here.
        /// </summary>
        public VectorOperationDescriptionVM(string operation, ParameterStructure.Values.MVOperationType operationType, string descriptionText, string descriptionImageLHSKey, double lhsHeight, string descriptionImageRHSKey, double rhsHeight)
        {
            this.Operation = operation;
            this.DescriptionText = descriptionText;
            this.OperationType = operationType;

            Image descriptionLhs = new Image();
            descriptionLhs.Source = LocalizationProvider.Instance.ResourceToImageSource(descriptionImageLHSKey);
            this.DescriptionLHS = descriptionLhs;
            this.LHS_Height = lhsHeight;

            Image descriptionRhs = new Image();
            descriptionRhs.Source = LocalizationProvider.Instance.ResourceToImageSource(descriptionImageRHSKey);
            this.DescriptionRHS = descriptionRhs;
            this.RHS_Height = rhsHeight;
        }


        /// <summary>
        /// Produces the operation followed by a colon and the description, for example "+: adds
        /// both vectors".
        /// </summary>
        public override string ToString()
        {
            return this.Operation + ": " + this.DescriptionText;
        }
    }
}
