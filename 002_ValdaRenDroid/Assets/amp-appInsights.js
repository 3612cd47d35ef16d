// Stand-in for the Azure Media Player Application Insights plugin (amp-appInsights.js), a telemetry plugin
// that can't be had here. It defines nothing: the video lesson page calls globalAppInsights.init only when
// `typeof globalAppInsights != 'undefined'`, so the player runs without telemetry.
