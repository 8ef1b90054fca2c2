public class PluginsPlaceholder {}
