/*
 * Display state of one schedule cell; the MVVM toolkit generates change-notifying properties, such
 * as Text and TextColor, from these fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace norvinia.Model;

public partial class ShiftCellStructure: ObservableObject
{
    [ObservableProperty] 
    string? text;

    [ObservableProperty] 
    string? imageResourceID;

    [ObservableProperty] 
    Color? textColor;

    [ObservableProperty] 
    Color? backgroundColor;

    [ObservableProperty] 
    Color? backgroundColorInfo;
    
    
}
