namespace Calteto.Nesting
{
    // File: DorriRio/.NET 8/Nesting/SpatialPartition/NestDelegates.cs
    public delegate void Generate(NestColumn[,] columns, double[,] sizes, int row, int column, double goalLength, double size, NestPart part);
}
