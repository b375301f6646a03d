namespace Cards.Documents
{
}
