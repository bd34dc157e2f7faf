namespace JujutsuWand
{
}
