// The gateway's JSON types are used throughout the library without a using of their namespace.
global using SharedResources.JsonDefinitions;
