internal sealed partial class WordConverter
{
    public enum CipherVariant
    {
        ECC_192,
        ECC_224,
        ECC_256,
        ECC_384,
        ECC_512,
        ECC_521,
        ECC_1024,
        ECC_2048,
        ECC_4096,
        ECC_8192
    }
}
