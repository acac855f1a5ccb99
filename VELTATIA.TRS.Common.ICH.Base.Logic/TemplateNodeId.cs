/*
 * Supplies the concrete template node identifiers by overriding each property of the base
 * Core.Logic.TemplateNodeId with a fixed string. Each value is "ich-m" followed by the characters
 * after "IchM" in the property name, one per hyphen-separated segment and lowercased; for example
 * IchM32P4 gives "ich-m3-2-p-4". Because the properties are getter-only with initializers, every
 * instance returns the same values and callers cannot change them.
 */
namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    using Core.Logic;

    /// <summary>
    /// The class has the same simple name as its base, so the base has to be written qualified as
    /// Core.Logic.TemplateNodeId.
    /// </summary>
    public class TemplateNodeId : Core.Logic.TemplateNodeId
    {
        public override string IchM23S { get; } = "ich-m2-3-s";
        public override string IchM23P { get; } = "ich-m2-3-p";
        public override string IchM273 { get; } = "ich-m2-7-3";
        public override string IchM32S { get; } = "ich-m3-2-s";
        public override string IchM32P { get; } = "ich-m3-2-p";
        public override string IchM32P4 { get; } = "ich-m3-2-p-4";
        public override string IchM32R { get; } = "ich-m3-2-r";
        public override string IchM32A1 { get; } = "ich-m3-2-a-1";
        public override string IchM32A2 { get; } = "ich-m3-2-a-2";
        public override string IchM32A3 { get; } = "ich-m3-2-a-3";
        public override string IchM535 { get; } = "ich-m5-3-5";
        public override string IchM537 { get; } = "ich-m5-3-7";
        public override string IchM4232 { get; } = "ich-m4-2-3-2";
        public override string IchM4231 { get; } = "ich-m4-2-3-1";
        /// <summary>
        /// Multi-digit names are also split into one digit per segment, so 42341 becomes the five
        /// levels "4-2-3-4-1".
        /// </summary>
        public override string IchM42341 { get; } = "ich-m4-2-3-4-1";
        public override string IchM5351 { get; } = "ich-m5-3-5-1";
        public override string IchM4227 { get; } = "ich-m4-2-2-7";
        public override string IchM4237 { get; } = "ich-m4-2-3-7";
        public override string IchM5314 { get; } = "ich-m5-3-1-4";
        public override string IchM5353 { get; } = "ich-m5-3-5-3";
        public override string IchM5354 { get; } = "ich-m5-3-5-4";
        public override string IchM536 { get; } = "ich-m5-3-6";
        public override string IchM43 { get; } = "ich-m4-3";
        public override string IchM52 { get; } = "ich-m5-2";
        public override string IchM54 { get; } = "ich-m5-4";
    }
}
