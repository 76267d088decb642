// ReSharper disable once CheckNamespace
internal class PriteTia_ProcessedByFody
{
    internal const string FodyVersion = "6.3.0.0";


    internal const string ReactiveUI = "13.1.1.3981";
}
