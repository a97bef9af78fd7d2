/*
 * Supplies the Hub's user-interface text: callers choose a language with SetLanguage and fetch
 * strings by key with Get or Format. The chosen language lives in one static field that every
 * caller shares, and it starts as German. Changing it raises LanguageChanged so open views can
 * re-read their text. The strings come from per-language tables built once when the type
 * initializes. German and English have their own entries, while French, Spanish, Italian and
 * Polish each get a copy of the English table. A lookup falls back from the current language to
 * English and then to the key itself, so Get never throws for an unknown key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SensorPulse.Hub.Core.Localization;

/// <summary>UI strings for Hub GUI (DE/EN; FR/ES/IT/PL fall back to English).</summary>
public static class HubLoc
{
    /// <summary>
    /// Codes accepted by SetLanguage, compared without regard to case; BuildTables must return a
    /// table under each of these codes.
    /// </summary>
    public static readonly IReadOnlyList<string> SupportedLanguages = new[] { "de", "en", "fr", "es", "it", "pl" };

    /// <summary>
    /// Always holds a lowercase code from SupportedLanguages, because SetLanguage is the only
    /// writer and it lowercases or substitutes "de"; Get uses it to pick the table.
    /// </summary>
    private static string _lang = "de";

    /// <summary>
    /// Raised synchronously from SetLanguage only when the language actually changes, after the new
    /// value is stored, so handlers that call Get already receive the new language's text.
    /// </summary>
    public static event Action? LanguageChanged;

    public static string CurrentLanguage => _lang;

    /// <summary>
    /// Normalizes the requested code and, if it differs from the current one, stores it and
    /// notifies subscribers; an unknown or null code selects German, not English.
    /// </summary>
    public static void SetLanguage(string? code)
    {
        // A null code is replaced by the empty string, which matches no entry and so selects "de".
        // A match is lowercased, so "EN" becomes "en" and "xx" becomes "de"; the null-forgiving
        // operator is sound because a null code never reaches that branch.
        var next = SupportedLanguages.Contains(code ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            ? code!.ToLowerInvariant()
            : "de";
        // Calling again with the same language, or with an unsupported code while German is
        // active, returns without raising LanguageChanged, so repeated calls do not make listeners
        // redraw.
        if (_lang == next)
            return;
        _lang = next;
        // The null-conditional call skips the notification when no handler is subscribed.
        LanguageChanged?.Invoke();
    }

    /// <summary>
    /// Declared after _lang, so the tables are built during the same static initialization and are
    /// ready before any Get call; nothing in this class changes them afterwards.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Tables = BuildTables();

    /// <summary>
    /// Resolves a key in three steps: the current language's table, then the English table, then
    /// the key text itself. Under German, a key found only in the English table shows its English
    /// text, and a key found nowhere, such as "Foo.Bar", is returned as "Foo.Bar".
    /// </summary>
    public static string Get(string key)
    {
        // Key matching is ordinal and case-sensitive, so "app.title" does not find "App.Title" and
        // falls through to the next steps.
        if (Tables.TryGetValue(_lang, out var table) && table.TryGetValue(key, out var s))
            return s;
        // English is indexed directly here, so the class depends on BuildTables always adding an
        // "en" entry; without it this line would throw KeyNotFoundException.
        if (Tables["en"].TryGetValue(key, out s))
            return s;
        // Returning the key instead of throwing or returning an empty string leaves a visible
        // marker in the UI for any untranslated key.
        return key;
    }

    /// <summary>
    /// Looks the key up through Get and fills its numbered placeholders. For example,
    /// Format("Scan.Found", 2) yields "Found 2 SensorPulse host(s)" in English and "2
    /// SensorPulse-Host(s) gefunden" in German. Callers must pass at least as many arguments as the
    /// highest placeholder index plus one, otherwise string.Format throws FormatException;
    /// "Scan.Progress" needs three. An unknown key is itself used as the format string.
    /// </summary>
    public static string Format(string key, params object[] args) => string.Format(Get(key), args);

    /// <summary>
    /// Builds the German and English tables by hand and maps every code in SupportedLanguages to a
    /// table; the outer dictionary ignores case in language codes, while keys inside each table
    /// stay case-sensitive.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> BuildTables()
    {
        // German entries. Values with {0}, {1} and {2} are format strings for Format and must keep
        // the same placeholder indices as their English counterparts, because callers pass the
        // same arguments whichever language is active.
        var de = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["App.Title"] = "SensorPulse Hub",
            ["App.Subtitle"] = "Überwachte PCs im Heimnetz (Companion-API)",
            ["Status.Ready"] = "Bereit",
            ["Scan.Start"] = "Netzwerk scannen",
            ["Scan.Cancel"] = "Abbrechen",
            ["Scan.AddSelected"] = "Aus Scan hinzufügen",
            ["Scan.Progress"] = "Scanne {0} … ({1}/{2})",
            ["Scan.Found"] = "{0} SensorPulse-Host(s) gefunden",
            ["Scan.TokenRequired"] = "Token erforderlich",
            ["Scan.FoundDetail"] = "Port {0}",
            ["Pc.Add"] = "PC hinzufügen",
            ["Pc.ImportJson"] = "JSON",
            ["Pc.Remove"] = "Entfernen",
            ["Pc.Refresh"] = "Aktualisieren",
            ["Pc.RefreshAll"] = "Alle aktualisieren",
            ["Pc.Status.NotYet"] = "Noch nicht abgefragt",
            ["Pc.Status.Refreshing"] = "Aktualisiere …",
            ["Pc.Status.Online"] = "Online",
            ["Pc.Status.Offline"] = "Offline",
            ["Pc.Status.Critical"] = "{0} kritisch",
            ["Pc.Status.Warning"] = "{0} Warnung",
            ["Pc.Error.Health"] = "Health-Check fehlgeschlagen",
            ["Section.Computers"] = "Überwachte PCs",
            ["Section.Scan"] = "Netzwerk-Scan",
            ["Section.Detail"] = "Live-Daten",
            ["Section.Settings"] = "Einstellungen",
            ["Label.Port"] = "API-Port",
            ["Label.Token"] = "Token (optional)",
            ["Label.Subnets"] = "Subnets",
            ["Label.Sensors"] = "Sensoren",
            ["Label.Alerts"] = "Alarme",
            ["Label.Quicklook"] = "Quicklook",
            ["Scan.FoundTitle"] = "Gefundene Instanzen",
            ["Scan.TokenHint"] = "Scan-Token (empfohlen – sonst nur „Token erforderlich“ ohne Hostname)",
            ["Detail.Updated"] = "Aktualisiert",
            ["Detail.Alerts"] = "Aktive Alerts",
            ["Detail.Sensors"] = "Sensoren",
            ["Detail.Welcome.Title"] = "Willkommen im SensorPulse Hub",
            ["Detail.Welcome.Text"] = "Scannen Sie das Heimnetzwerk, importieren Sie Pairing-JSON oder fügen Sie PCs manuell hinzu. Auf jedem PC müssen Localhost-API und Heimnetzwerk-API (LAN) aktiv sein.",
            ["Grid.Name"] = "Name",
            ["Grid.Type"] = "Typ",
            ["Grid.Value"] = "Wert",
            ["Grid.Unit"] = "Einheit",
            ["Grid.Status"] = "Status",
            ["Settings.GeneralLead"] = "Oberflächensprache und Speicherung von Sensorverlauf.",
            ["History.Enabled"] = "Verlauf speichern",
            ["Display.Required"] = "Kein DISPLAY gesetzt. Für GUI via SSH: ssh -X user@host",
            ["Settings.Title"] = "Hub-Einstellungen",
            ["Settings.Open"] = "Einstellungen öffnen",
            ["Settings.General"] = "Allgemein",
            ["Settings.Language"] = "Sprache",
            ["Settings.Database"] = "Datenbank",
            ["Settings.Close"] = "Schließen",
            ["Settings.LanguagePackNote"] = "FR/ES/IT/PL: UI-Texte verfügbar; F1-Hilfepakete folgen in einer späteren Version.",
            ["Language.De"] = "Deutsch",
            ["Language.En"] = "English",
            ["Language.Fr"] = "Français",
            ["Language.Es"] = "Español",
            ["Language.It"] = "Italiano",
            ["Language.Pl"] = "Polski",
            ["Import.Title"] = "Pairing-JSON importieren",
            ["Import.Lead"] = "JSON aus SensorPulse (Einstellungen → Companion) einfügen.",
            ["Import.Button"] = "Importieren",
            ["Import.Invalid"] = "Ungültiges Pairing-JSON.",
            ["Import.Cancel"] = "Abbrechen",
            ["AddPc.Title"] = "PC hinzufügen",
            ["AddPc.Host"] = "Host / IP",
            ["AddPc.Port"] = "Port",
            ["AddPc.Token"] = "Token",
            ["AddPc.Name"] = "Anzeigename",
            ["AddPc.Save"] = "Speichern",
            ["AddPc.HostRequired"] = "Host erforderlich.",
            ["AddPc.PortInvalid"] = "Port muss zwischen 1024 und 65535 liegen.",
            ["Dialog.AlreadyListed"] = "Dieser Host ist bereits in der Liste.",
            ["Dialog.RemoveConfirm"] = "{0} wirklich entfernen?",
            ["SqlAdmin.Title"] = "SQL Admin",
            ["SqlAdmin.Tables"] = "{0} Tabelle(n)",
            ["SqlAdmin.Rows"] = "{0} Zeile(n)",
            ["SqlAdmin.RowsAffected"] = "{0} Zeile(n) geändert",
            ["SqlAdmin.BackupDone"] = "Backup: {0}",
            ["SqlAdmin.Optimized"] = "Datenbank optimiert.",
            ["SqlAdmin.Reload"] = "Tabellen neu laden",
            ["SqlAdmin.Execute"] = "Ausführen",
            ["SqlAdmin.Backup"] = "Backup",
            ["SqlAdmin.Optimize"] = "Optimieren",
            ["SqlAdmin.Close"] = "Schließen",
            ["SqlAdmin.Tab.SqlEditor"] = "SQL Editor",
            ["SqlAdmin.Tab.Structure"] = "Struktur",
            ["SqlAdmin.Command.Clear"] = "Leeren",
            ["SqlAdmin.Command.Format"] = "Formatieren",
            ["SqlAdmin.ResultsHint"] = "SELECT ausführen, um Ergebnisse anzuzeigen.",
            ["SqlAdmin.Sidebar.FilterTables"] = "Tabellen filtern…",
            ["SqlAdmin.Sidebar.Tables"] = "TABELLEN",
            ["SqlAdmin.Sidebar.Connected"] = "Verbunden",
            ["SqlAdmin.Schema.Columns"] = "Spalte",
            ["Help.Title"] = "SensorPulse Hub – Hilfe",
            ["OpenSqlAdmin"] = "SQL Admin öffnen",
            ["NoPcSelected"] = "Kein PC ausgewählt",
            ["Hub.Metric.Cpu"] = "CPU",
            ["Hub.Metric.Gpu"] = "GPU",
            ["Hub.Metric.Ram"] = "RAM",
            ["Hub.Metric.CpuTemp"] = "CPU-Temp",
            ["Hub.Metric.GpuTemp"] = "GPU-Temp",
            ["Hub.Metric.Alerts"] = "Alarme",
        };

        // English entries double as the fallback for every language through Get, so a key added
        // only here still appears, in English, while German is selected.
        var en = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["App.Title"] = "SensorPulse Hub",
            ["App.Subtitle"] = "Monitored PCs on your home network (Companion API)",
            ["Status.Ready"] = "Ready",
            ["Scan.Start"] = "Scan network",
            ["Scan.Cancel"] = "Cancel",
            ["Scan.AddSelected"] = "Add from scan",
            ["Scan.Progress"] = "Scanning {0} … ({1}/{2})",
            ["Scan.Found"] = "Found {0} SensorPulse host(s)",
            ["Scan.TokenRequired"] = "Token required",
            ["Scan.FoundDetail"] = "Port {0}",
            ["Pc.Add"] = "Add PC",
            ["Pc.ImportJson"] = "JSON",
            ["Pc.Remove"] = "Remove",
            ["Pc.Refresh"] = "Refresh",
            ["Pc.RefreshAll"] = "Refresh all",
            ["Pc.Status.NotYet"] = "Not queried yet",
            ["Pc.Status.Refreshing"] = "Refreshing …",
            ["Pc.Status.Online"] = "Online",
            ["Pc.Status.Offline"] = "Offline",
            ["Pc.Status.Critical"] = "{0} critical",
            ["Pc.Status.Warning"] = "{0} warning",
            ["Pc.Error.Health"] = "Health check failed",
            ["Section.Computers"] = "Monitored PCs",
            ["Section.Scan"] = "Network scan",
            ["Section.Detail"] = "Live data",
            ["Section.Settings"] = "Settings",
            ["Label.Port"] = "API port",
            ["Label.Token"] = "Token (optional)",
            ["Label.Subnets"] = "Subnets",
            ["Label.Sensors"] = "Sensors",
            ["Label.Alerts"] = "Alerts",
            ["Label.Quicklook"] = "Quicklook",
            ["Scan.FoundTitle"] = "Detected instances",
            ["Scan.TokenHint"] = "Scan token (recommended – otherwise only \"token required\" without hostname)",
            ["Detail.Updated"] = "Updated",
            ["Detail.Alerts"] = "Active alerts",
            ["Detail.Sensors"] = "Sensors",
            ["Detail.Welcome.Title"] = "Welcome to SensorPulse Hub",
            ["Detail.Welcome.Text"] = "Scan your home network, import pairing JSON, or add PCs manually. On each PC, localhost API and home network (LAN) API must be enabled in SensorPulse.",
            ["Grid.Name"] = "Name",
            ["Grid.Type"] = "Type",
            ["Grid.Value"] = "Value",
            ["Grid.Unit"] = "Unit",
            ["Grid.Status"] = "Status",
            ["Settings.GeneralLead"] = "UI language and sensor history storage.",
            ["History.Enabled"] = "Save history",
            ["Display.Required"] = "No DISPLAY set. For GUI via SSH: ssh -X user@host",
            ["Settings.Title"] = "Hub settings",
            ["Settings.Open"] = "Open settings",
            ["Settings.General"] = "General",
            ["Settings.Language"] = "Language",
            ["Settings.Database"] = "Database",
            ["Settings.Close"] = "Close",
            ["Settings.LanguagePackNote"] = "FR/ES/IT/PL: UI strings available; F1 help packs in a later release.",
            ["Language.De"] = "German",
            ["Language.En"] = "English",
            ["Language.Fr"] = "French",
            ["Language.Es"] = "Spanish",
            ["Language.It"] = "Italian",
            ["Language.Pl"] = "Polish",
            ["Import.Title"] = "Import pairing JSON",
            ["Import.Lead"] = "Paste JSON from SensorPulse (Settings → Companion).",
            ["Import.Button"] = "Import",
            ["Import.Invalid"] = "Invalid pairing JSON.",
            ["Import.Cancel"] = "Cancel",
            ["AddPc.Title"] = "Add PC",
            ["AddPc.Host"] = "Host / IP",
            ["AddPc.Port"] = "Port",
            ["AddPc.Token"] = "Token",
            ["AddPc.Name"] = "Display name",
            ["AddPc.Save"] = "Save",
            ["AddPc.HostRequired"] = "Host is required.",
            ["AddPc.PortInvalid"] = "Port must be between 1024 and 65535.",
            ["Dialog.AlreadyListed"] = "This host is already listed.",
            ["Dialog.RemoveConfirm"] = "Remove {0}?",
            ["SqlAdmin.Title"] = "SQL Admin",
            ["SqlAdmin.Tables"] = "{0} table(s)",
            ["SqlAdmin.Rows"] = "{0} row(s)",
            ["SqlAdmin.RowsAffected"] = "{0} row(s) changed",
            ["SqlAdmin.BackupDone"] = "Backup: {0}",
            ["SqlAdmin.Optimized"] = "Database optimized.",
            ["SqlAdmin.Reload"] = "Reload tables",
            ["SqlAdmin.Execute"] = "Execute",
            ["SqlAdmin.Backup"] = "Backup",
            ["SqlAdmin.Optimize"] = "Optimize",
            ["SqlAdmin.Close"] = "Close",
            ["SqlAdmin.Tab.SqlEditor"] = "SQL Editor",
            ["SqlAdmin.Tab.Structure"] = "Structure",
            ["SqlAdmin.Command.Clear"] = "Clear",
            ["SqlAdmin.Command.Format"] = "Format",
            ["SqlAdmin.ResultsHint"] = "Run SELECT to display results.",
            ["SqlAdmin.Sidebar.FilterTables"] = "Filter tables…",
            ["SqlAdmin.Sidebar.Tables"] = "TABLES",
            ["SqlAdmin.Sidebar.Connected"] = "Connected",
            ["SqlAdmin.Schema.Columns"] = "Column",
            ["Help.Title"] = "SensorPulse Hub – Help",
            ["OpenSqlAdmin"] = "Open SQL Admin",
            ["NoPcSelected"] = "No PC selected",
            ["Hub.Metric.Cpu"] = "CPU",
            ["Hub.Metric.Gpu"] = "GPU",
            ["Hub.Metric.Ram"] = "RAM",
            ["Hub.Metric.CpuTemp"] = "CPU temp",
            ["Hub.Metric.GpuTemp"] = "GPU temp",
            ["Hub.Metric.Alerts"] = "Alerts",
        };

        // French, Spanish, Italian and Polish each receive their own copy of the English entries,
        // so selecting one of them currently shows English text while CurrentLanguage still
        // reports its own code.
        return new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["de"] = de,
            ["en"] = en,
            ["fr"] = new Dictionary<string, string>(en, StringComparer.Ordinal),
            ["es"] = new Dictionary<string, string>(en, StringComparer.Ordinal),
            ["it"] = new Dictionary<string, string>(en, StringComparer.Ordinal),
            ["pl"] = new Dictionary<string, string>(en, StringComparer.Ordinal),
        };
    }
}
