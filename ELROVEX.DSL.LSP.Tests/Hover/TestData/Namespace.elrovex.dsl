# meta: {}
name$$space a:
    pass
