/// <summary>
/// Empty internal class. Inside CountDown321Canvas, the name Notifier refers to that class's nested
/// delegate instead.
/// </summary>
internal class Notifier {
}
