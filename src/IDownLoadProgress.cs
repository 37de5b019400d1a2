namespace HejSvenska4
{
}
