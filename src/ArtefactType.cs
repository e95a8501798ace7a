namespace AutoChess
{
    public enum ArtefactType
    {
        Sword,
        Shield,
        Amulet,
    }
}
