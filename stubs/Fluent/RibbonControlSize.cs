// Stand-in for the outside ribbon library Fluent: the sizes of ribbon controls and the properties that all ribbon
// buttons share (Header, SizeDefinition, Size).
using System;
using System.Windows;

namespace Fluent
{
    /// <summary>
    /// Display size of a ribbon control: Large wraps the header into a narrow column, Middle shows it on one line.
    /// </summary>
    public enum RibbonControlSize
    {
        /// <summary>Header wrapped into a narrow column</summary>
        Large,
        /// <summary>Header on one line</summary>
        Middle,
    }

    /// <summary>
    /// The properties shared by the ribbon controls; each control adds itself as owner.
    /// </summary>
    public static class RibbonProperties
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached("Header", typeof(object), typeof(RibbonProperties),
            new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached("Size", typeof(RibbonControlSize), typeof(RibbonProperties),
            new FrameworkPropertyMetadata(RibbonControlSize.Large, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// Sizes of the control from the widest ribbon to the narrowest, e.g. "Large, Middle". The ribbon here
        /// does not shrink, so the first entry sets <see cref="SizeProperty"/>.
        /// </summary>
        public static readonly DependencyProperty SizeDefinitionProperty = DependencyProperty.RegisterAttached("SizeDefinition", typeof(string), typeof(RibbonProperties),
            new FrameworkPropertyMetadata(null, OnSizeDefinitionChanged));

        private static void OnSizeDefinitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string definition = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(definition))
                return;

            string first = definition.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];
            RibbonControlSize size;
            if (Enum.TryParse(first, true, out size))
                d.SetValue(SizeProperty, size);
        }
    }
}
