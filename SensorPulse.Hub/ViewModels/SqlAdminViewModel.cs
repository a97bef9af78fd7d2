using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SensorPulse.Hub.Core.Localization;
using SensorPulse.Hub.Core.Services;

namespace SensorPulse.Hub.ViewModels;

/// <summary>Lists the Hub database's tables and runs the SQL typed in, as typed.</summary>
public sealed partial class SqlAdminViewModel : ObservableObject
{
    private readonly HubDatabaseService _database;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TablesText))]
    private IReadOnlyList<string> _tables = [];

    [ObservableProperty]
    private string _sqlText = "SELECT * FROM clients";

    [ObservableProperty]
    private SqlQueryResult? _result;

    [ObservableProperty]
    private string _statusText = HubLoc.Get("SqlAdmin.ResultsHint");

    public SqlAdminViewModel(HubDatabaseService database)
    {
        _database = database;
        _tables = database.GetTableNames();
    }

    public string TablesText => HubLoc.Format("SqlAdmin.Tables", Tables.Count);

    public string Title => HubLoc.Get("SqlAdmin.Title");
    public string ExecuteLabel => HubLoc.Get("SqlAdmin.Execute");
    public string CloseLabel => HubLoc.Get("SqlAdmin.Close");

    [RelayCommand]
    private void Execute()
    {
        try
        {
            Result = _database.ExecuteSql(SqlText);
            StatusText = Result.Columns.Count > 0
                ? HubLoc.Format("SqlAdmin.Rows", Result.Rows.Count)
                : HubLoc.Format("SqlAdmin.RowsAffected", Result.RecordsAffected);
        }
        catch (Exception ex)
        {
            // SQLite's refusal (or an empty text) is shown; the window stays as it is.
            StatusText = ex.Message;
        }

        // A CREATE or DROP changes the table list.
        Tables = _database.GetTableNames();
    }
}
